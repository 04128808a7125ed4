using LORVEVEX.DamageRelated;
using UnityEngine;

namespace LORVEVEX.Menu
{
    /* the higher, the harder <= important!*/
    [System.Serializable]
    public enum LORVEVEXDifficulty
    {
        /// <summary>
        /// Ordinal order is relied on: a higher value means harder, so do not reorder.
        /// </summary>
        EASY,
        NORMAL,
        HARD
    }
}
