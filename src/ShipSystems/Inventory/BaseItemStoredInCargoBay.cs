/*
 * Pairs a cargo item with a count, and Volume is per-item volume times count: 4 items of 2.5 take
 * 10.
 */
using System;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Inventory
{
    [Serializable]
    public struct BaseItemStoredInCargoBay : ItemStoredInCargoBay 
    {
        public CargoBayItem Item { get; set; }
        public int Count { get; set; }

        public float Volume => Item.Volume * Count;

        public BaseItemStoredInCargoBay(CargoBayItem item, int count)
        {
            Item = item;
            Count = count;
        }
    }
}
