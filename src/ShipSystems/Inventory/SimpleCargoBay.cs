/*
 * Cargo bay bounded by a serialized maximum volume, holding one entry per distinct item with a
 * running count. Start loads the configured initial items through Put. Put and Take adjust counts,
 * drop entries that reach zero and raise RaiseCargoChangeEvent with the item's new count. Volume
 * figures are summed from the entries on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipSystems.Weapons;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Inventory
{
    public class SimpleCargoBay : MonoBehaviour, CargoBay
    {
        [SerializeField] private float maxVolume;
        [SerializeField] private List<InitiallyStoredItem> initialItems;
        [SerializeField] private List<ItemStoredInCargoBay> myItems = new List<ItemStoredInCargoBay>();

        public event EventHandler<KeyValuePair<CargoBayItem, int>> RaiseCargoChangeEvent;
        
        public float VolumeTaken => myItems.Sum(i => i.Volume);
        public float VolumeFree => maxVolume - VolumeTaken;
        public float VolumeTotal => maxVolume;

        public List<InitiallyStoredItem> InitialItems => initialItems;
        public Dictionary<CargoBayItem, int> ItemManifest => myItems.ToDictionary(i => i.Item, i => i.Count);

        private void Start()
        {
            // Each configured item is a MonoBehaviour that must also be a CargoBayItem, or the
            // cast throws.
            initialItems.ForEach(it => Put((CargoBayItem) it.item, it.count));
        }

        /// <summary>
        /// Rounds down: with 10 free and an item volume of 3, 3 more fit.
        /// </summary>
        public int HowManyCanStillFit(CargoBayItem item) => Mathf.FloorToInt(VolumeFree / item.Volume);
        
        /// <summary>
        /// Adds without checking free volume. A missing item first gets a zero-count entry, so the
        /// list keeps one entry per item, which ItemManifest's ToDictionary relies on.
        /// </summary>
        public void Put(CargoBayItem item, int count)
        {
            var itemInCargo = myItems.Find(i => i.Item == item);
            if (itemInCargo == null)
            {
                itemInCargo = new BaseItemStoredInCargoBay(item, 0);
                myItems.Add(itemInCargo);
            }

            itemInCargo.Count += count;
            OnCargoChange(item, itemInCargo.Count);
        }

        public void Take(CargoBayItem item, int count)
        {
            var itemInCargo = myItems.Find(i => i.Item == item);
            if (itemInCargo == null)
            {
                Debug.LogError("Taking item that is not in cargo bay");
                return;
            }
            itemInCargo.Count-= count;
            // Entries at zero or below are removed, yet the event still reports the resulting
            // count, which may be 0 or negative.
            if (itemInCargo.Count <= 0)
            {
                if (itemInCargo.Count < 0)
                {
                    Debug.LogError("Negative items left in cargo bay");
                }
                myItems.Remove(itemInCargo);
            }
            OnCargoChange(item, itemInCargo.Count);
        }

        public BaseMissile FindAnyMissile()
        {
            return myItems.Where(i => i.Item is BaseMissile).Select(i => i.Item as BaseMissile).FirstOrDefault();
        }

        public int Count(CargoBayItem item)
        {
            var fromManifest = myItems.FirstOrDefault(i => i.Item == item);
            if (fromManifest != null)
            {
                return fromManifest.Count;
            }

            return 0;
        }

        public int IndexOf(CargoBayItem item)
        {
            // Matches by Label rather than by reference, and returns -1 when absent.
            return myItems.FindIndex(i => i.Item.Label == item.Label);
        }

        public CargoBayItem FindNextItem(CargoBayItem item)
        {
            if (myItems.Count == 0)
            {
                return null;
            }
            var myIndex = IndexOf(item);
            // Wraps from the last entry to the first. An item that is not found gives -1 + 1 = 0,
            // so the first entry is returned.
            if (myIndex + 1 >= myItems.Count)
            {
                return myItems[0].Item;
            }
            return myItems[myIndex + 1].Item;
        }

        private void OnCargoChange(CargoBayItem item, int count)
        {
            RaiseCargoChangeEvent?.Invoke(this, new KeyValuePair<CargoBayItem,int>(item, count));
        }

        [Serializable]
        public struct InitiallyStoredItem
        {
            public MonoBehaviour item;
            public int count;
        }
    }
}
