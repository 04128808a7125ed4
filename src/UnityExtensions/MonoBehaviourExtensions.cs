/*
 * Null-guarded wrappers around Unity components that run a function or component lookup and wrap
 * the result in InstantOptional, or return a list for SelectMany. The guards use Unity's
 * overloaded ==, so a destroyed component counts as null, just like a missing reference.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.Utility;
using UnityEngine;

namespace UnityExtensions
{
    public static class MonoBehaviourExtensions
    {
        public static InstantOptional<T> Select<T>(this MonoBehaviour go, Func<MonoBehaviour, T> func)
        {
            if (go == null)
            {
                return InstantOptional<T>.Empty;
            }

            return InstantOptional<T>.FromNullable(func(go));
        }
        
        /// <summary>
        /// The same null-safe Select for any component, such as a Transform.
        /// </summary>
        public static InstantOptional<U> Select<T, U>(this T component, Func<T, U> func) where T : Component
        {
            // func is not invoked at all when component compares equal to null.
            return component == null ? InstantOptional<U>.Empty : InstantOptional<U>.FromNullable(func(component));
        }

        public static IEnumerable<T> SelectMany<T>(this MonoBehaviour go, Func<MonoBehaviour, IEnumerable<T>> func)
        {
            if (go == null)
            {
                // A fresh empty List, so callers can enumerate the result without a null check.
                IEnumerable<T> result = new List<T>();
                return result;
            }

            return func(go);
        }

        public static InstantOptional<T> FindComponent<T>(this MonoBehaviour go)
        {
            // There is no null guard here, unlike Select: go must be a live component, because
            // GetComponent is called on it directly.
            return InstantOptional<T>.FromNullable(go.GetComponent<T>());
        }
        
        public static InstantOptional<T> FindComponentInChildren<T>(this MonoBehaviour go)
        {
            return InstantOptional<T>.FromNullable(go.GetComponentInChildren<T>());
        }
    }
}
