using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.Utility
{
   // https://answers.unity.com/questions/460727/how-to-serialize-dictionary-with-unity-serializatio.html

   // I would prefer this to be a Dictionary instead of a List, but Unity doesn't support that anymore
   [Serializable]
   public struct SerializableKeyValuePair<K, V>
   {
      public SerializableKeyValuePair(K key, V value)
      {
         this.key = key;
         this.value = value;
      }

      [SerializeField]
      private K key;
      public K Key => key;
      [SerializeField]
      private V value;
      public V Value => value;
   }

   /// <summary>
   /// A Dictionary that Unity can serialize: it is stored as two parallel lists of keys and values.
   /// </summary>
   [Serializable]
   public abstract class SerializableDictionary<TKey, TValue> : ISerializationCallbackReceiver
   {
      public Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

      [SerializeField]
      private List<TKey> keys = new List<TKey>();
      [SerializeField]
      private List<TValue> values = new List<TValue>();

      public static T New<T>() where T : SerializableDictionary<TKey, TValue>, new()
      {
         return new T();
      }

      public void OnBeforeSerialize()
      {
         keys = dictionary.Keys.ToList();
         values = dictionary.Values.ToList();
      }

      public void OnAfterDeserialize()
      {
         // A key without a value (lists of unequal length) is dropped.
         dictionary = new Dictionary<TKey, TValue>();
         for (var i = 0; i < Math.Min(keys.Count, values.Count); i++)
         {
            dictionary[keys[i]] = values[i];
         }
      }
   }

   public static class MapHelper
   {
      /// <summary>
      /// Returns null when the key is absent.
      /// </summary>
      [CanBeNull]
      public static V MapGet<K, V>(K key, List<SerializableKeyValuePair<K, V>> map) where K: IEquatable<K> where V: class
      {
         if (MapHas(key, map))
         {
            // Single throws if the key occurs more than once in the list.
            return (from e in map
                    where e.Key.Equals(key)
                    select e.Value).Single();
         }

         return null;
      }
      
      /// <summary>
      /// A linear scan, so each lookup costs O(n).
      /// </summary>
      public static bool MapHas<K, V>(K key, List<SerializableKeyValuePair<K, V>> map) where K : IEquatable<K>
      {
         return map.Any(e => e.Key.Equals(key));
      }
   }
}
