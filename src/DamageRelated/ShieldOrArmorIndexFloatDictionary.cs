/*
 * A concrete, serializable map from side to value. DamageHelper uses its entry count to choose the
 * damage model.
 */
using System;
using LORVEVEX.Utility;

namespace LORVEVEX.DamageRelated
{
    [Serializable]
    public class ShieldOrArmorIndexFloatDictionary:SerializableDictionary<ShieldOrArmorIndex, float>
    {
    }
}
