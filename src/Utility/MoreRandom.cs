/*
 * Random helpers built on UnityEngine.Random: a coin-flip sign, a point in a spherical shell and
 * an array element.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
	public static class MoreRandom
	{
		public static float Sign => UnityEngine.Random.value > 0.5f ? 1f : -1f;
		
		public static Vector3 InsideUnitSphere(float minR, float maxR)
		{
			// These guards return the origin for ranges that the rejection loop below could rarely
			// or never satisfy, such as a shell at the sphere's edge.
			if (minR >= 0.99f)	return Vector3.zero;
			if (maxR <= 0.01f) return Vector3.zero;
			if (minR > maxR) return Vector3.zero;
			minR = Mathf.Clamp01(minR);
			maxR = Mathf.Clamp01(maxR);
			Vector3 pos;
			do
			{
				pos = UnityEngine.Random.insideUnitSphere;	
			}
			while ((pos.magnitude < minR || pos.magnitude > maxR));
			return pos;
		}

		public static T Element<T>(T[] array)
		{
			// The int Range excludes its upper bound, so the index runs from 0 to Length - 1.
			return array[UnityEngine.Random.Range(0, array.Length)];
		}
	}
}
