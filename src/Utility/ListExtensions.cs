/*
 * Concatenates a list with further items into a new list, leaving the source list unchanged.
 */
using System.Collections.Generic;

namespace LORVEVEX.Utility
{
	public static class ListExtensions
	{
		public static List<T> Merge<T>(this List<T> list, IEnumerable<T> items)
		{
			var result = new List<T>();
			result.AddRange(list);
			result.AddRange(items);
			return result;
		}

		public static List<T> Merge<T>(this List<T> list, params T[] items)
		{
			// The cast selects the IEnumerable overload; without it this call would bind back to
			// itself.
			return Merge(list, (IEnumerable<T>) items);
		}
	}
}
