using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using UnityEngine;

namespace LORVEVEX.Utility
{
    [Serializable]
    public class PriorityQueue<T>
    {
        /// <summary>
        /// List that is sorted by priority
        /// </summary>
        [SerializeField]
        private List<PriorityQueueEntry<T>> list = new List<PriorityQueueEntry<T>>();
        /// <summary>
        /// Whether or not the queue is currently being updated, using BeginUpdate() and EndUpdate()
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// The current number of elements in the queue
        /// </summary>
        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Get a result by index. No error checking
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                return list[index].Item;
            }
        }

        /// <summary>
        /// List of items, in their sorted order
        /// </summary>
        public List<T> ToList
        {
            get
            {
                return list.Select(e => e.Item).ToList();
            }
        }

        /// <summary>
        /// Add an item to the queue
        /// </summary>
        /// <param name="itemToAdd"></param>
        /// <param name="itemPriority"></param>
        public void Add(T itemToAdd, int itemPriority, int itemWeight = 0)
        {
            // initialise an index to begin at front of queue
            int indexToInsert = 0;
            // Find the insertion point for the new element
            int newItemPriority = itemPriority + itemWeight;
            while (indexToInsert < list.Count)
            {
                // The list is kept in descending effective priority. Using <= puts a new item
                // before existing items of equal priority, so among equals the newest comes first.
                if (list[indexToInsert].EffectivePriority <= newItemPriority)
                {
                    break;
                }

                indexToInsert++;
            }

            // Create a new PriorityQueueEntry that holds the item
            PriorityQueueEntry<T> newItem = new PriorityQueueEntry<T>()
            {
                Item = itemToAdd,
                Priority = itemPriority,
                Weight = itemWeight
            };

            // Insert new item
            if (indexToInsert >= list.Count)
            {
                // Inserting at end of queue
                list.Add(newItem);
            }
            else
            {
                // Inserting in middle of queue
                list.Insert(indexToInsert, newItem);
            }
        }

        /// <summary>
        /// Remove an object from the queue
        /// </summary>
        /// <param name="itemToRemove"></param>
        public void Remove(T itemToRemove)
        {
            int index = FindIndex( itemToRemove );
            if( index != -1 )
                list.RemoveAt( index );
        }

        /// <summary>
        /// Start an update of the priorities of various elements. Changes will not be taken into account until the update ends.
        /// </summary>
        public void BeginUpdate()
        {
            // Set the 'new' value of each item to the current value
            list.ForEach(i => { i.NewPriority = i.Priority; i.NewWeight = i.Weight; } );
            // Until EndUpdate, changes are made only to the New values, so the order and
            // PriorityOf stay as they were.
            isUpdating = true;
        }

        /// <summary>
        /// Update the new priority of an item in the queue. Will not affect the ordering of elements in the queue until an EndUpdate is performed
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newPriority"></param>
        public void UpdatePriority(T item, int newPriority)
        {
            if (!isUpdating)
            {
                throw new InvalidOperationException("Start with BeginUpdate, conclude with EndUpdate");
            }
            // An item that is not in the queue gives index -1, and the list indexer then throws
            // ArgumentOutOfRangeException.
            list[FindIndex(item)].NewPriority = newPriority;
        }

        /// <summary>
        /// Update the weight of an item. Weight is a temporary modifier of priority. This essentially allows adjusting
        /// priority without affecting existing priority.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newWeight"></param>
        public void UpdateWeight(T item, int newWeight)
        {
            if (!isUpdating)
            {
                throw new InvalidOperationException("Start with BeginUpdate, conclude with EndUpdate");
            }
            list[FindIndex(item)].NewWeight = newWeight;
        }

        /// <summary>
        /// Conclude an update of item priorities, and reset the priority queue based on the new results
        /// </summary>
        public void EndUpdate()
        {
            // Update all priorities and weights, without touching order of list.
            list.ForEach(i => { i.Priority = i.NewPriority; i.Weight = i.NewWeight; });
            // Resort the entire queue. This is inneficient at scale (where a tree is more appropriate), but easy
            list.Sort( new Comparison<PriorityQueueEntry<T>>((a, b) => b.EffectivePriority.CompareTo(a.EffectivePriority)) );
            // List.Sort is not stable, so items of equal priority may change their relative order
            // after an update.
            isUpdating = false;
        }

        /// <summary>
        /// Find index of an item in the queue, returns -1 if not existing in queue
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int FindIndex(T item)
        {
            // This calls Equals on the stored item, so a null item in the queue throws here.
            return list.FindIndex(i => i.Item.Equals(item));
        }

        /// <summary>
        /// Get current effective priority of the specified item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int PriorityOf(T item)
        {
            // Find returns null for a missing item, so this throws NullReferenceException rather
            // than returning a default.
            return list.Find(i => i.Item.Equals(item)).EffectivePriority;
        }
    }
}
