using System;
using System.Collections.Generic;
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class OrderedDictionary<K, V>
    {
        /// <summary>
        /// The ring keeps insertion order and the dictionary gives lookup by key; both must stay in
        /// step.
        /// </summary>
        private TokenRing<V> ring = new TokenRing<V>();
        private Dictionary<K, V> dict = new Dictionary<K, V>();

        /// <summary>
        /// Adds something to the end of the ordered dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(K key, V value)
        {
            // A duplicate key throws in dict.Add after the value is already in the ring, so the
            // two collections then fall out of step.
            ring.Add(value);
            dict.Add(key, value);
        }

        /// <summary>
        /// Removes the specified item from the list if present.
        /// </summary>
        /// <param name="key"></param>
        public void Remove(K key)
        {
            if (!dict.ContainsKey(key))
            {
                return;
            }
            var value = dict[key];
            // The ring removes by value, so two keys that share one value affect the same ring
            // entry.
            ring.Remove(value);
            dict.Remove(key);
        }

        /// <summary>
        /// Returns the next token in the ring from the specified one.
        /// Calling Next on the last item in the collection will return the first item. 
        /// </summary>
        /// <param name="key">The token whose next item is to be retrieved.</param>
        /// <returns>The next token in the ring</returns>
        public V Next(K key)
        {
            // An unknown key throws KeyNotFoundException.
            var value = dict[key];
            return ring.Next(value);
        }
        
        public V Prev(K key)
        {
            var value = dict[key];
            return ring.Prev(value);
        }

        public int IndexOf(V value)
        {
            return ring.IndexOf(value);
        }

        public int IndexOf(K key)
        {
            var value = dict[key];
            return ring.IndexOf(value);
        }

        public void Clear()
        {
            dict.Clear();
            ring.Clear();
        } 
        
        public V this[int index]
        {
            get { return ring[index]; }
        }

        public V this[K key]
        {
            get { return dict[key]; }
        }
        public V First => ring.First;
        public V Last => ring.Last;

        public int Count => ring.Count;

        public List<V> ToList()
        {
            return ring.ToList();
        }
    }
}
