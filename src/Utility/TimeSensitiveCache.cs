/*
 * Caches values per key for entryExpireTime seconds of Time.time and computes missing or expired
 * values through the caller's function.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.Utility {
    public class TimeSensitiveCache<KEY, VALUE> {
        
        private readonly float entryExpireTime;
        private readonly Dictionary<KEY, Entry> store = new Dictionary<KEY, Entry>();

        public TimeSensitiveCache(float entryExpireTime) {
            this.entryExpireTime = entryExpireTime;
        }

        public VALUE Get(KEY key, Supplier<VALUE> getFunc, Predicate<VALUE> persistFunc = null) {
            if (IsExpired(key)) {
                if (store.ContainsKey(key)) {
                    store.Remove(key);
                }
                VALUE value = getFunc();
                // A value that persistFunc rejects is still returned but not stored, so the next
                // call computes it again.
                if (persistFunc == null || persistFunc(value)) {
                    store.Add(key, new Entry(value, Time.time));
                }
                return value;
            }
            return store[key].value;
        }
        
        private bool IsExpired(KEY key) {
            // Expiry is inclusive: with 2 seconds and an entry added at 10, the entry is served
            // until Time.time reaches 12; an expire time of 0 recomputes on every call.
            return !store.ContainsKey(key) || (store[key].timeAdded + entryExpireTime) <= Time.time;
        }

        private struct Entry {
            
            internal readonly VALUE value;
            internal readonly float timeAdded;

            public Entry(VALUE value, float timeAdded) {
                this.value = value;
                this.timeAdded = timeAdded;
            }
        }
    }
}
