using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.Utility
{
   // better than Nullable<T> because work for any type
   // and inspired by java.util.Optional ;)
   [Serializable]
   public class Optional<T>: ISerializationCallbackReceiver
   {
      #region FIELD AND PROPERTY
      [SerializeField]
      private T      value;
      [SerializeField]
      private bool   hasValue;

      /// <exception cref="InvalidOperationException">if this optional is empty</exception>
      public virtual T Value
      {
         get
         {
            if (hasValue)
            {
               return value;
            }
            throw new InvalidOperationException("Optional has no value");
         }
      }

      public virtual bool HasValue
      {
         get { return hasValue; }
      }
      #endregion

      #region CONSTRUCTOR
      protected Optional(T value, bool hasValue)
      {
         this.value = value;
         this.hasValue = hasValue;
      }
      #endregion

      #region FACTORY METHOD
      /// <summary>
      /// Returns an empty {@code Optional} instance.  No value is present for this
      /// {@code Optional}.
      /// </summary>
      /// <returns>an empty {@code Optional}</returns>
      public static Optional<T> Empty { get { return new Optional<T>(default(T), false); } }

      /// <summary>
      /// Returns an {@code Optional} with the specified present non-null value.
      /// </summary>
      /// <param name="value">the value to be present, which must be non-null</param>
      /// <returns>an {@code Optional} with the value present</returns>
      ///<exception cref="InvalidOperationException">if value is null</exception>
      public static Optional<T> Of(T value)
      {
         // This rejects null references only; for value types the check never fires, so Of(0)
         // holds a value.
         if (value == null)
            throw new InvalidOperationException("Optional.Of called with null value");
         return new Optional<T>(value, true);
      }

      [Conditional("UNITY_ASSERTIONS")]
      private static void ComplainAboutMonoBehaviorsAndGOs(object value)
      {
         if ((value is GameObject) || (value is MonoBehaviour))
         {
            throw new InvalidOperationException("use InstantOptional instead");
         }
      }

      /// <summary>
      /// Returns an {@code Optional} describing the given value, if
      /// non-{@code null}, otherwise returns an empty {@code Optional}.
      /// </summary>
      /// <param name="value">the possibly-null value to describe</param>
      /// <returns>an {@code Optional} with a present value if the specified value
      /// is non-{@code null}, otherwise an empty {@code Optional}</returns>
      public static Optional<T> FromNullable(T value)
      {
         // Null yields Empty rather than throwing, unlike Of.
         return value == null ? Empty : Of(value);
      }
      #endregion

      #region ALTERNATIVE METHOD
      /// <summary>
      /// Return <see cref="Value"/> if present, otherwise return <paramref name="valueIfAbsent"/>.
      /// </summary>
      /// <param name="valueIfAbsent">the value to be returned if there is no value present</param>
      /// <returns>the value, if present, otherwise valueIfAbsent</returns>
      public T OrElse(T valueIfAbsent)
      {
         return !HasValue ? valueIfAbsent : Value;
      }

      /// <summary>
      /// Perform given action if <see cref="Value"/> is absent
      /// </summary>
      /// <param name="action">the action to be performed if there is no value present</param>
      public void OrElseDo(Action action)
      {
         if (!HasValue)
         {
            action();
         }
      }

      /// <summary>
      /// Return <see langword="this"/> if present, otherwise <paramref name="alternative"/>.
      /// </summary>
      /// <param name="alternative">the alternative object to be returned if there is no value present</param>
      /// <returns>this, if present, otherwise alternative</returns>
      public Optional<T> Or(Optional<T> alternative)
      {
         // Returns this instance itself rather than a copy when a value is present.
         return HasValue ? this : alternative;
      }

      /// <summary>
      /// Return <see cref="Value"/> if present, otherwise take <paramref name="valueIfAbsent"/>.
      /// </summary>
      /// <param name="valueIfAbsent">the supplier which will return value to be returned if there is no value present</param>
      /// <returns>the value, if present, otherwise result of <paramref name="valueIfAbsent"/></returns>
      public T OrElseTake(Supplier<T> valueIfAbsent)
      {
         // The supplier is called only when no value is present, so any costly fallback is skipped
         // otherwise.
         return !HasValue ? valueIfAbsent() : Value;
      }
      #endregion

      #region SELECT METHOD
      /// <summary>
      /// Return an <see cref="Optional"/> containing mapped value if <see cref="Value"/> is present and not null,
      /// otherwise return empty <see cref="Optional"/>.
      /// </summary>
      /// <typeparam name="U">value type of mapper return</typeparam>
      /// <param name="mapper">the mapping function to apply to the value, if present</param>
      /// <returns>an <see cref="Optional"/> describing the result of applying a mapping function to the value of this <see cref="Optional"/>,
      /// if a value is present, otherwise an empty <see cref="Optional"/></returns>
      public virtual Optional<U> Select<U>(Func<T, U> mapper)
      {
         if (!HasValue)
         {
            return Optional<U>.Empty;
         }
         try
         {
            // FromNullable turns a null mapper result into Empty.
            return Optional<U>.FromNullable(mapper(Value));
         }
         catch (Exception e)
         {
            // A destroyed Unity object raises MissingReferenceException on access, so a mapper
            // touching one yields Empty instead of throwing. Every other exception is rethrown.
            if ((e is MissingReferenceException) || (e is NullReferenceException))
            {
               return Optional<U>.Empty;
            }
            throw;
         }
      }

      /// <summary>
      /// Return mapped <see cref="Optional"/> value if <see cref="Value"/> is present,
      /// otherwise return empty <see cref="Optional"/>.
      /// </summary>
      /// <typeparam name="U">element type of mapper function returned optional</typeparam>
      /// <param name="mapper">the mapping function to apply to the value, if present</param>
      /// <returns>the result of applying an <see cref="Optional"/>-bearing mapping function to the
      /// value of this <see cref="Optional"/>, if a value is present,
      /// otherwise an empty <see cref="Optional"/></returns>
      public virtual Optional<U> FlatSelect<U>(Func<T, Optional<U>> mapper)
      {
         if (!HasValue)
         {
            return Optional<U>.Empty;
         }
         try
         {
            // The mapper's own Optional is returned as it is, so it can itself be empty.
            return mapper(Value);
         }
         catch (Exception e)
         {
            if ((e is MissingReferenceException) || (e is NullReferenceException))
            {
               return Optional<U>.Empty;
            }
            throw;
         }
      }

      /// <summary>
      /// Return all non-null item in <paramref name="mapper"/> result if <see cref="Value"/> is present.
      /// otherwise return empty collection.
      /// </summary>
      /// <typeparam name="U">element type of mapper function returned enumerable</typeparam>
      /// <param name="mapper">the mapping function to apply to the value, if present</param>
      /// <returns>the result of <paramref name="mapper"/> flatten into a single stream, if a value is present,
      /// otherwise an empty collection.</returns>
      public IEnumerable<U> SelectMany<U>(Func<T, IEnumerable<U>> mapper)
      {
         if (!HasValue)
         {
            return new List<U>();
         }
         try
         {
            // Where is lazy, so an exception thrown while the caller enumerates the result escapes
            // this catch; only one thrown while the mapper itself runs is caught here.
            return mapper(Value).Where(result => result != null);
         }
         catch (Exception e)
         {
            if ((e is MissingReferenceException) || (e is NullReferenceException))
            {
               return new List<U>();
            }
            throw;
         }
      }
      #endregion

      #region FILTERING METHOD
      /// <summary>
      /// If a value is present, and the value matches the given
      /// predicate(<paramref name="filter"/>), return this {@code
      /// Optional}, otherwise return an empty {@code Optional}.
      /// </summary>
      /// <param name="filter">a predicate to apply to the value, if present</param>
      /// <returns>an {@code Optional} describing the value of this {@code
      /// Optional} if a value is present and the value matches the
      /// given predicate, otherwise an empty {@code
      /// Optional}
      /// </returns>
      public Optional<T> Where(Func<T, bool> filter)
      {
         // The filter is never called when there is no value.
         if (!HasValue || !filter(Value))
         {
            return Optional<T>.Empty;
         }
         return this;
      }
      #endregion

      #region ACTION METHOD
      public Optional<T> IfPresent(Action<T> actionToPerform)
      {
         if (HasValue)
         {
            actionToPerform(Value);
         }
         return this;
      }

      public Optional<T> IfNotPresent(Action actionToPerform)
      {
         if (!HasValue)
         {
            actionToPerform();
         }
         return this;
      }
      #endregion

      #region DIRECT ACCESS METHOD
      public T OrDefault
      {
         get { return !HasValue ? default(T) : Value; }
      }

      public static Optional<U> FromNullable<U>(U? nullable) where U : struct
      {
         // Converts a Nullable struct; this is generic over U, so it is reachable through any
         // Optional<T>.
         return nullable.HasValue ? Optional<U>.Of(nullable.Value) : Optional<U>.Empty;
      }
      #endregion

      #region CONVERT METHOD
      /// <summary>
      /// Return copy of <see cref="Value"/> wrapped with array if <see cref="Value"/> is present,
      /// otherwise return empty array.
      /// </summary>
      /// <returns>array contain copy of optional value</returns>
      public T[] ToSingleArray()
      {
         if (!HasValue)
         {
            return new T[0];
         }
         return new [] {Value};
      }
      #endregion

      #region Serialization Fixes

      public void OnBeforeSerialize()
      {
      }

      public void OnAfterDeserialize()
      {
         // Unity serializes both fields, so a stale value can come back with the flag unset;
         // resetting it makes an empty Optional hold default(T) again.
         if (!hasValue)
            value = default(T);
      }
      #endregion
   }


   /// <summary>
   /// An optional without allocations that can only be used to directly get a component from the gameobject of a component or to check for null
   /// </summary>
   /// <typeparam name="T"></typeparam>
   public class InstantOptional<T> : Optional<T>
   {
      #region private
      /// <summary>
      /// Records Time.frameCount at construction so that use in a later frame can be caught.
      /// </summary>
      private int frameCountAtCreation;
      #endregion
      #region PUBLIC
      /// <summary>
      /// Returns an empty {@code Optional} instance.  No value is present for this
      /// {@code Optional}.
      /// </summary>
      /// <returns>an empty {@code Optional}</returns>
      public static new InstantOptional<T> Empty { get { return new InstantOptional<T>(default(T), false); } }

      /// <exception cref="InvalidOperationException">if this optional is empty</exception>
      public override T Value
      {
         get
         {
            return base.Value;
         }
      }

      public override bool HasValue
      {
         get
         {
            return base.HasValue;
         }
      }
      #endregion

      #region METHODS
      [Conditional("UNITY_ASSERTIONS")]
      private void PerformTimingCheck()
      {
         if (Time.frameCount != frameCountAtCreation)
         {
            throw new InvalidOperationException("InstantOptional can only be used immediately after it was created.");
         }
      }

      protected InstantOptional(T value, bool hasValue) : base(value, hasValue)
      {
         frameCountAtCreation = Time.frameCount;
      }

      /// <summary>
      /// Returns an {@code Optional} with the specified present value.
      /// </summary>
      /// <param name="value">the value to be present</param>
      /// <returns>an {@code Optional} with the value present</returns>
      public static new InstantOptional<T> Of(T value)
      {
         return new InstantOptional<T>(value, true);
      }

      /// <summary>
      /// Returns an {@code Optional} describing the given value, if
      /// non-{@code null}, otherwise returns an empty {@code Optional}.
      /// </summary>
      /// <param name="value">the possibly-null value to describe</param>
      /// <returns>an {@code Optional} with a present value if the specified value
      /// is non-{@code null}, otherwise an empty {@code Optional}</returns>
      public static new InstantOptional<T> FromNullable(T value)
      {
         return value == null ? Empty : Of(value);
      }
      #endregion
      #region SELECT METHOD
      /// <summary>
      /// Return an <see cref="Optional"/> containing mapped value if <see cref="Value"/> is present and not null,
      /// otherwise return empty <see cref="Optional"/>.
      /// </summary>
      /// <typeparam name="U">value type of mapper return</typeparam>
      /// <param name="mapper">the mapping function to apply to the value, if present</param>
      /// <returns>an <see cref="Optional"/> describing the result of applying a mapping function to the value of this <see cref="Optional"/>,
      /// if a value is present, otherwise an empty <see cref="Optional"/></returns>
      public override Optional<U> Select<U>(Func<T, U> mapper)
      {
         if (!HasValue)
         {
            return InstantOptional<U>.Empty;
         }
         try
         {
            return InstantOptional<U>.FromNullable(mapper(Value));
         }
         catch (Exception e)
         {
            if ((e is MissingReferenceException) || (e is NullReferenceException))
            {
               // The fallback here is a plain Optional, not an InstantOptional.
               return Optional<U>.Empty;
            }
            throw;
         }
      }

      /// <summary>
      /// See <see cref="OptionalExtensions.FindComponent{T}"/>.
      /// </summary>
      /// <typeparam name="U"></typeparam>
      /// <returns></returns>
      public Optional<U> GetComponent<U>()
      {
         // The cast gives null when the value is not a Component, so the call throws
         // NullReferenceException and Select turns that into Empty.
         return this.Select(obj => (obj as Component).GetComponent<U>());
      }
      #endregion
   }

   public static class OptionalExtensions
   {
      public static Optional<T> ToOptional<T>(this T value)
      {
         return Optional<T>.FromNullable(value);
      }

      public static InstantOptional<T> ToInstantOptional<T>(this T value)
      {
         return InstantOptional<T>.FromNullable(value);
      }

      /// <summary>
      /// Shortcut for InstantOptional{T}.FromNullable(one.GetComponent{T})
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="me"></param>
      /// <returns></returns>
      public static InstantOptional<T> FindComponent<T>(this Component me)
      {
         // GetComponents with index 0 is used instead of GetComponent, and an empty array maps to
         // Empty.
         var cache = me.GetComponents<T>();
         return cache.Length > 0 ? InstantOptional<T>.FromNullable(cache[0]) : InstantOptional<T>.Empty;
      }
   }
}
