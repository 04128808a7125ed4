/*
 * Null-object cargo bay: it reports an empty manifest and no volume, says nothing more fits, and
 * throws InvalidOperationException on any Put or Take. One shared static empty dictionary serves
 * every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Inventory
{
    [Serializable]
    public class NullCargoBay : ScriptableObject, CargoBay
    {
        private static readonly Dictionary<CargoBayItem, int> EmptyDictionary = new Dictionary<CargoBayItem, int>();
        public Dictionary<CargoBayItem, int> ItemManifest => EmptyDictionary;
        public float VolumeTaken => 0;
        public float VolumeFree => 0;
        public int HowManyCanStillFit(CargoBayItem item) => 0;
        public void Put(CargoBayItem item, int count)
        {
            throw new InvalidOperationException("storing in null cargo bay");
        }

        public void Take(CargoBayItem item, int count)
        {
            throw new InvalidOperationException("taking from null cargo bay");
        }
    }
}
