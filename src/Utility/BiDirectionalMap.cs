/*
 * Holds a one-to-one mapping as two dictionaries kept in step by Add, so lookups work from key to
 * value and from value to key. Both keys and values must be unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.Utility
{
    public class BiDirectionalMap<K, V>
    {
        private readonly Dictionary<K, V> normal = new Dictionary<K, V>();
        private readonly Dictionary<V, K> reverse = new Dictionary<V, K>();

        public BiDirectionalMap(params object[] args)
        {
            if (args.Length % 2 == 1)
            {
                Debug.LogError($"expected an even argument count (got: {args.Length}");
            }

            // Arguments are read as key, value pairs: ("a", 1, "b", 2) adds a→1 and b→2. With an
            // odd count the error is logged and the trailing unpaired argument is ignored.
            for (var i = 1; i < args.Length; i += 2)
            {
                var k = (K)args[i - 1];
                var v = (V)args[i];
                Add(k, v);
            }
        }

        public K[] Keys => normal.Keys.ToArray();
        public V[] Values => reverse.Keys.ToArray();

        public V Normal(K key)
        {
            return normal[key];
        }

        public K Reverse(V reverseKey)
        {
            return reverse[reverseKey];
        }

        public void Add(K key, V value)
        {
            normal.Add(key, value);
            // Dictionary.Add throws on a duplicate key here, and this reverse add throws on a
            // duplicate value.
            reverse.Add(value, key);
        }

        public bool ContainsKey(K key)
        {
            return normal.ContainsKey(key);
        }

        public bool ContainsValue(V value)
        {
            return reverse.ContainsKey(value);
        }

        public void ForEach(Action<K, V> action)
        {
            normal.ForEach(pair => action(pair.Key, pair.Value));
        }
    }
}
