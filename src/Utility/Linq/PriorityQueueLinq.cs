/*
 * Adds predicate Count, Where and a ForEach to PriorityQueue by forwarding to LINQ and
 * List.ForEach on its ToList member.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVEVEX.Utility.Linq {
    internal static class PriorityQueueLinq {

        public static int Count<T>(this PriorityQueue<T> queue, Func<T, bool> predicate) {
            return queue.ToList.Count(predicate);
        }
        
        public static IEnumerable<T> Where<T>(this PriorityQueue<T> queue, Func<T, bool> predicate) {
            // Deferred: the predicate runs only when the result is enumerated.
            return queue.ToList.Where(predicate);
        }

        public static void ForEach<T>(this PriorityQueue<T> queue, Action<T> action) {
            queue.ToList.ForEach(action);
        }
    }
}
