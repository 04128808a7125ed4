/*
 * Enums for the shield and armor damage model: layer, side index, damaged part, and how many sides
 * a model splits into.
 */
using UnityEngine;

namespace LORVEVEX.DamageRelated
{
    public enum ShieldOrArmor
    {
        SHIELD,
        ARMOR
    }

    public enum ShieldOrArmorIndex
    {
        FRONT,//0
        BACK,//1
        LEFT,//2
        RIGHT,//3
        TOP,//4
        BOTTOM//5
    }

    public enum DamageType
    {
        SHIELDS,
        HULL,
        SHIELDS_THEN_HULL
    }

    public enum ShieldOrArmorDamageModel
    {
        ABSENT,
        TWO_SIDES,
        FOUR_SIDES,
        SIX_SIDES,
    }
}
