/*
 * Both methods return the first non-null argument, scanning left to right. When every argument is
 * null or none is given, FirstNonNull throws ArgumentNullException and TryFirstNonNull returns
 * null.
 */
using JetBrains.Annotations;

namespace LORVEVEX.Utility
{
   public static class Objects
   {
      public static T FirstNonNull<T>(params T[] items) where T: class
      {
         foreach (T item in items)
         {
            if (item != null)
            {
               return item;
            }
         }
         throw new System.ArgumentNullException("items", "Expected one of arguments to not be null");
      }

      [CanBeNull]
      public static T TryFirstNonNull<T>(params T[] items) where T : class
      {
         foreach (T item in items)
         {
            if (item != null)
            {
               return item;
            }
         }
         return null;
      }
   }
}
