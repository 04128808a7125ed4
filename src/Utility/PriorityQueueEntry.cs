/*
 * Holds one PriorityQueue item with its priority and weight, whose sum is the effective priority
 * used for ordering. NewPriority and NewWeight hold staged values that BeginUpdate seeds and
 * EndUpdate copies back.
 */
using System;
using UnityEngine;

namespace LORVEVEX.Utility
{
    [Serializable]
    public class PriorityQueueEntry<T>
    {
        private T item;
        private int priority;
        private int newPriority;

        private int weight;
        private int newWeight;
        
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        /// <summary>
        /// For example, priority 5 with weight -2 gives 3.
        /// </summary>
        public int EffectivePriority => priority + weight;

        public int NewPriority
        {
            get { return newPriority; }
            set { newPriority = value; }
        }

        public int Weight
        {
            get { return weight; }
            set { weight = value; }
        }

        public int NewWeight
        {
            get { return newWeight; }
            set { newWeight = value; }
        }

        public T Item
        {
            get { return item; }
            set { item = value; }
        }
    }
}
