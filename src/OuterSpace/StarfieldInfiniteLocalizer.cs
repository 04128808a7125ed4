using System.Collections;
using System.Linq;
using UnityEngine;
using SpaceGraphicsToolkit;

namespace LORVEVEX.OuterSpace
{
	/// <summary>
	/// Ensures that an infinite starfield always displays background stars when the player is
	/// inside the nebula.
	/// </summary>
	[RequireComponent(typeof(SgtStarfieldInfinite))]
	public class StarfieldInfiniteLocalizer : MonoBehaviour
	{
		/// <summary>
		/// Starfield shape of the local nebula.
		/// </summary>
		[SerializeField] private NebulaShape nebulaShape;
		private SgtStarfieldInfinite starfield;
		/// <summary>
		/// How close the player needs to get to the outer surface of the nebula's surface before
		/// we start translating it.
		/// </summary>
		private float activationDistance;
		private float originalNearThickness;
		private float distanceToCamera = -1;

		public bool IsInside { get; set; }
		
		private void Start()
		{
			starfield = GetComponent<SgtStarfieldInfinite>();
			// The 1000 units are extra margin beyond the nebula's farthest point plus the
			// starfield's far radius.
			activationDistance = nebulaShape.FarthestPointDistance + starfield.FarRadius + 1000;
			originalNearThickness = starfield.NearThickness;
			StartCoroutine(MainLoop());
		}

		private IEnumerator MainLoop()
		{
			while (true)
			{
				// Wait each frame until a camera exists and the shape can be queried.
				if (FindCamera() == null || !nebulaShape.IsReady)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				// Inside the nebula the original thickness is restored and the check relaxes to
				// every five seconds.
				if (IsInside)
				{
					starfield.NearThickness = originalNearThickness;
					yield return new WaitForSeconds(5);
					continue;
				}
				
				distanceToCamera =
					nebulaShape.FindClosestSurfacePoint(FindCamera().transform.position).Distance;
				// Near thickness grows with distance from the surface but never drops below the
				// configured value.
				starfield.NearThickness = Mathf.Max(originalNearThickness, distanceToCamera);
				starfield.UpdateMaterial();
				// Near the nebula the update runs each frame; far away only every five seconds.
				yield return distanceToCamera <= activationDistance
					? (object)new WaitForEndOfFrame()
					: new WaitForSeconds(5);
			}
			// ReSharper disable once IteratorNeverReturns
		}

		private Camera FindCamera()
		{
			return Utility.EntityManagers.Instance.starshipCameraControl.Camera;
		}
	}
}
