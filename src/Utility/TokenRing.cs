/*
 * Ordered list treated as a ring: Next and Prev return an item's neighbour, wrapping from last to
 * first and back.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORVEVEX.Utility {
    public class TokenRing<V> {
        
        private List<V> list = new List<V>();

        public void Add(V value) {
            list.Add(value);
        }

        public void Remove(V value) {
            list.Remove(value);
        }

        public V Next(V item) {
            // With duplicates, IndexOf uses the first occurrence.
            int i = list.IndexOf(item);
            // An absent item also falls back to First; for a, b, c, Next(c) is a, and on an empty
            // ring the result is default.
            if (i == -1 || i == (list.Count - 1)) {
                return First;
            }
            return list[i + 1];
        }

        public V Prev(V item) {
            int i = list.IndexOf(item);
            if (i == -1 || i == 0) {
                return Last;
            }
            return list[i - 1];
        }

        public int IndexOf(V value) {
            return list.IndexOf(value);
        }

        public V First => !list.Any() ? default : list[0];

        public V Last => !list.Any() ? default : list[list.Count - 1];

        public V this[int index] => list[index];
        
        public void Clear() {
            list.Clear();
        }

        public int Count => list.Count;

        public List<V> ToList() {
            // Returns a fresh copy, so changes to it leave the ring untouched.
            return list.Select(x => x).ToList();
        }
    }
}
