/*
 * Defines a spherical region around an object that registers with the EntityManagers
 * spheresOfInfluence registry on Start and unregisters on destroy. Subclasses can skip
 * registration by overriding ShouldRegisterWithEntityManager. The Rigidbody is cached in Awake,
 * which runs before any Start, so other components can read it from their own Start.
 */
using UnityEngine;
using LORVEVEX.Common;

namespace LORVEVEX.OuterSpace
{
	[RequireComponent(typeof(NamedObject))]
	public class SphereOfInfluence : MonoBehaviour
	{
		public float radius;
		public bool canBeOrbited;
		public float preferredWarpLandingDistance;
		private Rigidbody rigidbody;

		public string DebugName { get { return this.gameObject.name ?? ""; } }
		public Rigidbody Rigidbody { get { return rigidbody; } }

		void Awake()
		{
			// Without a Rigidbody on the object, this stays null and so does the Rigidbody
			// property.
			rigidbody = GetComponent<Rigidbody>();
		}

		void Start()
		{
			if (ShouldRegisterWithEntityManager())
			{
				Utility.EntityManagers.Instance.spheresOfInfluence.Register(this);
			}
		}

		void OnDestroy()
		{
			// Unregistering is skipped when no EntityManagers instance exists, for example when it
			// was destroyed first.
			if (ShouldRegisterWithEntityManager() && Utility.EntityManagers.Instance != null)
			{
				Utility.EntityManagers.Instance.spheresOfInfluence.Unregister(this);
			}
		}

		protected virtual bool ShouldRegisterWithEntityManager()
		{
			return true;
		}

		public bool isPointInside(Vector3 worldPoint)
		{
			// The sphere is centred on this object's position, and points exactly at the radius
			// count as inside.
			return (Vector3.Distance(this.transform.position, worldPoint) <= radius);
		}
	}
}
