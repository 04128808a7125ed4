/*
 * Builds predicate delegates: NotP and Not wrap a predicate so it returns the negation, and True
 * accepts every object.
 */
using System;

namespace LORVEVEX.Utility
{
    public static class Predicates
    {
        public static Predicate<T> NotP<T>(Predicate<T> f)
        {
            return x => !f(x);
        }

        public static Func<T, bool> Not<T>(Func<T, bool> f)
        {
            return x => !f(x);
        }

        public static Predicate<object> True
        {
            get { return x => true; }
        }
    }
}
