using LORVEVEX.OuterSpace;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class OrbitHelper : SphereOfInfluence
    {
        public SphereOfInfluence referenceBody;

        private Rigidbody rigidbody;
        /// <summary>
        /// This is set at Awake, so don't try configuring it in Start to prevent initialisation-order problems
        /// </summary>
        public Rigidbody Rigidbody => rigidbody;

        private void Awake()
        {
            // Cached in Awake so that other components can read the Rigidbody in their own Start.
            rigidbody = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            // A zero radius and canBeOrbited set to false keep this helper from acting as a body
            // anything can orbit.
            radius = 0;
            canBeOrbited = false;
        }

        protected override bool ShouldRegisterWithEntityManager()
        {
            // Kept out of the entity manager, so it is not listed with real spheres of influence.
            return false;
        }
    }
}
