/*
 * Marks a region of space with altered conditions: sensor range scaling, a warp ban, a blocked
 * outside view, background noise and orientation loss. The region is either a sphere of `radius`
 * or a custom NebulaShape. On Start each instance takes a single-bit Id, waits until its custom
 * shape is ready and then registers with the EntityManagers SpecialConditions registry. The static
 * point queries read from that registry, and OnDestroy unregisters the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;

namespace LORVEVEX.OuterSpace
{
	public class SpecialConditions : MonoBehaviour
	{
		public float sensorRangeMod = 1;
		public float radius;
		public bool forbidWarp;
		public bool cannotSeeOutside;
		[SerializeField]
		private float backgroundNoise;
		[SerializeField]
		private AnimationCurve backgroundNoiseDistribution;
		[SerializeField] private bool causesOrientationLoss;
		/// <summary>
		/// Ids are single bits (1, 2, 4 … 128), so several can be combined in one byte mask.
		/// Static, so the count spans all instances in the process.
		/// </summary>
		private static byte nextFreeId = 1;
		[SerializeField] private NebulaShape customShape;
		public bool CausesOrientationLoss { get { return causesOrientationLoss; } }
		public byte Id { get; private set; }
		public NebulaShape CustomShape { get { return customShape; } }

		private IEnumerator Start()
		{
			if (Id == 0)
			{
				// After 128 the left shift overflows the byte to 0, so only eight Ids exist. The
				// ninth and later instances log this error and keep Id 0.
				if (nextFreeId == 0)
				{
					//ran out of IDs
					Debug.LogError("ran out of IDs for SpecialConditions!");
				}

				Id = nextFreeId;
				nextFreeId <<= 1;
			}

			if (customShape != null)
			{
				// Polls every 0.1 s of scaled time, so registration happens only once the shape
				// reports ready.
				while (!customShape.IsReady)
				{
					yield return new WaitForSeconds(0.1f);
				}
			}


			Utility.EntityManagers.Instance.SpecialConditions.Register(this);
		}

		private void OnDestroy()
		{
			if (Utility.EntityManagers.Instance != null)
			{
				Utility.EntityManagers.Instance.SpecialConditions.Unregister(this);
			}
		}

		public static IEnumerable<SpecialConditions> SpecialConditionsForPoint(Vector3 point, Func<SpecialConditions, bool> filterFunction)
		{
			return Utility.EntityManagers.Instance.SpecialConditions.SpecialConditionsForPoint(point).Where(filterFunction);
		}

		public static IEnumerable<SpecialConditions> SpecialConditionsForPoint(Vector3 point)
		{
			// The overload without a filter passes one that accepts every region.
			return SpecialConditionsForPoint(point, ignored => true);
		}

		public bool IsPointInside(Vector3 worldPosition)
		{
			if (customShape != null)
			{
				// With a custom shape, containment is decided entirely by the shape and radius is
				// ignored.
				return customShape.IsPointInside(worldPosition);
			}
			
			return Vector3.Distance(worldPosition, this.transform.position) <= radius;
		}

		public float NoiseAtPoint(Vector3 position)
		{
			if (backgroundNoise <= 0) return 0;
			// Distance is divided by radius, so the curve is read at 0 at the centre and 1 at the
			// radius. Example: radius 100 and a point 50 away read the curve at 0.5, and the
			// result is multiplied by backgroundNoise. This uses radius even when a custom shape
			// is set.
			return backgroundNoiseDistribution.Evaluate(Vector3.Distance(transform.position, position) / radius) *
					backgroundNoise;
		}
	}
}
