/*
 * Serializable list of five order kinds: move, attack, escort, enter orbit, patrol.
 */
using System;

namespace LORVEVEX.AI
{
    [Serializable]
    public enum SerializedOrderType
    {
        MOVE,
        ATTACK,
        ESCORT,
        ENTER_ORBIT,
        PATROL
    }
}
