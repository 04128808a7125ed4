/*
 * Adds predicate Count, Where and All to BiDirectionalList by forwarding to LINQ over its inner
 * list, so no copy is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVEVEX.Utility.Collections.Linq {
    internal static class BiDirectionalListLinq {
        
        public static int Count<T, H>(this BiDirectionalList<T, H> list,  Func<T, bool> predicate) where H : class {
            return list.InnerList.Count(predicate);
        }
        
        public static IEnumerable<T> Where<T, H>(this BiDirectionalList<T, H> list,  Func<T, bool> predicate) where H : class {
            // Where is deferred, so it sees the list as it is when the result is enumerated.
            return list.InnerList.Where(predicate);
        }

        public static bool All<T, H>(this BiDirectionalList<T, H> list, Func<T, bool> predicate) where H : class {
            return list.InnerList.All(predicate);
        }
    }
}
