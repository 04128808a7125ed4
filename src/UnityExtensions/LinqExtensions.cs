/*
 * LINQ-style helpers over IEnumerable that return a fallback value instead of throwing on an empty
 * sequence, plus iteration, single-element and random-pick helpers. The OrZero methods call the
 * standard Enumerable operator and catch InvalidOperationException, so an empty source yields 0. A
 * non-empty source yields the real result, which may itself be 0 or negative. The single-element
 * and random helpers return Optional or InstantOptional values, and each of them materializes the
 * source with ToArray, so the source is enumerated exactly once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Controllers;
using LORVEVEX.Utility;
using UnityEngine;
using Random = UnityEngine.Random;

namespace UnityExtensions
{
    public static class LinqExtensions
    {
        public static float SumOrZero<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector)
        {
            // Only an InvalidOperationException whose message contains the given text maps to 0;
            // the match is on the message text, so any other InvalidOperationException is rethrown
            // unchanged.
            try
            {
                return source.Sum(selector);
            }
            catch (InvalidOperationException e)
            {
                if (e.Message.Contains("Sequence contains no elements"))
                {
                    return 0f;
                }

                throw;
            }
        }

        public static float SumOrZero(this IEnumerable<float> source)
        {
            // Same message-text test as the selector overload: only that exception message becomes
            // 0f, and anything else propagates.
            try
            {
                return source.Sum();
            }
            catch (InvalidOperationException e)
            {
                if (e.Message.Contains("Sequence contains no elements"))
                {
                    return 0f;
                }

                throw;
            }
        }

        // Summary:
        //     Performs the specified action on each element of the specified System.Collections.Generic.IEnumerable`1.
        //
        // Parameters:
        //   source:
        //     The System.Collections.Generic.IEnumerable`1 whose elements the action is performed
        //     on.
        //
        //   action:
        //     An action to be performed on each source element.
        //
        // Type parameters:
        //   T:
        //     The element type of your source.
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        // Summary:
        //     Performs the specified action on each element of the specified System.Collections.Generic.IEnumerable`1.
        //
        // Parameters:
        //   source:
        //     The System.Collections.Generic.IEnumerable`1 whose elements the action is performed
        //     on.
        //
        //   action:
        //     An action to be performed on each source element.
        //
        // Type parameters:
        //   T:
        //     The element type of your source.
        public static void ForEach<T>(this IEnumerable<T> source, Action<T,int> action)
        {
            // The index passed to action counts elements in enumeration order from 0, so a
            // three-element source gives 0, 1, 2.
            int i = 0;
            foreach (T item in source)
            {
                action(item, i);
                i++;
            }
        }

        public static T FirstOrElse<T>(this IEnumerable<T> source, T valueIfEmpty)
        {
            // An element equal to default(T) is treated like an empty source: for ints, [0, 5]
            // with valueIfEmpty 7 returns 7, and a null first element of a reference type does the
            // same.
            var value = source.FirstOrDefault();
            return value != null && !value.Equals(default(T)) ? value : valueIfEmpty;
        }

        public static string DebugString<T>(this IEnumerable<T> source)
        {
            return "[" + source.Aggregate("", (a, b) => $"{a}, {b}") + "]";
        }

        public static Optional<U> SelectSingle<T, U>(this IEnumerable<T> source, Func<T, U> selector)
        {
            // All selector calls run before the count is checked, because the projection is fully
            // materialized first.
            var array = source.Select(selector.Invoke).ToArray();
            switch (array.Length)
            {
                case 0:
                    return Optional<U>.Empty;
                case 1:
                    return InstantOptional<U>.Of(array[0]);
                default:
                    // Two or more values throw an InvalidCastException, not the
                    // InvalidOperationException that Enumerable.Single uses, so callers must catch
                    // this type.
                    throw new InvalidCastException($"expected collection ${array.DebugString()} to contain only one item");
            }
        }

        public static Optional<T> SelectSingle<T>(this IEnumerable<T> source)
        {
            // Same rule as the projecting overload without a selector: 0 elements give Empty, 1
            // gives that element, and 2 or more throw.
            var array = source.ToArray();
            switch (array.Length)
            {
                case 0:
                    return Optional<T>.Empty;
                case 1:
                    return InstantOptional<T>.Of(array[0]);
                default:
                    throw new InvalidCastException($"expected collection ${array.DebugString()} to contain only one item");
            }
        }

        public static Optional<T> FirstOptional<T>(this IEnumerable<Optional<T>> source)
        {
            // Returns the first Optional as it stands, whether it holds a value or not; an empty
            // sequence yields default(Optional<T>).
            return source.FirstOrDefault();
        }

        public static InstantOptional<T> RandomElement<T>(this IEnumerable<T> source)
        {
            var array = source.ToArray();
            if (array.Length == 0)
            {
                return InstantOptional<T>.Empty;
            }
            // Unity's integer Random.Range excludes the upper bound, so the index falls in
            // 0..Length-1, and a one-element array always yields its only element.
            return InstantOptional<T>.Of(array[Random.Range(0, array.Length)]);
        }

        public static float AverageOrZero<T>(this IEnumerable<T> source, Func<T, float> keySelector)
        {
            try
            {
                // Enumerable.Average throws InvalidOperationException on an empty sequence, and
                // this catch turns that into 0; every InvalidOperationException maps to 0 here,
                // with no message check.
                return source.Average(keySelector);
            }
            catch (InvalidOperationException)
            {
                return 0f;
            }
        }

        public static float MaxOrZero<T>(this IEnumerable<T> source, Func<T, float> keySelector)
        {
            try
            {
                // An empty source gives 0, but a non-empty source whose largest key is -3 returns
                // -3, so 0 does not by itself mean empty.
                return source.Max(keySelector);
            }
            catch (InvalidOperationException)
            {
                return 0f;
            }
        }

        public static int MaxOrZero<T>(this IEnumerable<T> source, Func<T, int> keySelector)
        {
            try
            {
                // Integer counterpart of the float overload: empty gives 0, otherwise the true
                // maximum.
                return source.Max(keySelector);
            }
            catch (InvalidOperationException)
            {
                return 0;
            }
        }

        public static float MinOrZero<T>(this IEnumerable<T> source, Func<T, float> keySelector)
        {
            try
            {
                // Keys 2 and 5 return 2, so a 0 result comes either from an empty source or from a
                // key that is itself 0.
                return source.Min(keySelector);
            }
            catch (InvalidOperationException)
            {
                return 0;
            }
        }
    }
}
