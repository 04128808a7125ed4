using FORGE3D;
using Unity.Collections;
using UnityEngine;

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Updates a pair of line renderer components into a raygun effect.
    /// </summary>
    public class RayGunEffect : MonoBehaviour
    {
        #region Inspector set

        /// <summary>
        /// Main line.
        /// </summary>
        [SerializeField]
        private LineRenderer lineRendererA;

        /// <summary>
        /// Secondary line.
        /// </summary>
        [SerializeField]
        private LineRenderer lineRendererB;

        /// <summary>
        /// The emitter that emits the projectiles (beams).
        /// </summary>
        [SerializeField]
        private Transform projectileEmitter;

        /// <summary>
        /// Used to alter the lightning's length.
        /// </summary>
        [SerializeField]
        private F3DLightning f3DLightning;

        /// <summary>
        /// Projectile emitter of this beam.
        /// </summary>
        public Transform ProjectileEmitter
        {
            get { return this.projectileEmitter; }
            set { this.projectileEmitter = value; }
        }

        #endregion Inspector set

        #region Unity interface

        /// <summary>
        /// Initialize the arrays.
        /// </summary>
        private void Start()
        {
            // Persistent allocation must be released by hand, which OnDestroy does.
            positions = new NativeArray<Vector3>(2, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            this.lineRendererA.SetPositions(positions);
            this.lineRendererB.SetPositions(positions);
        }

        /// <summary>
        /// Reposition the raygun and cast a ray, modifying from its result the lightning's length.
        /// </summary>
        private void Update()
        {
            // Reposition first.
            this.transform.position = this.projectileEmitter.transform.position;
            this.transform.rotation = this.projectileEmitter.transform.rotation;

            // Positions are in local space, so the start point stays at this object's origin.
            positions[0] = Vector3.zero;

            // Get the line of sight.
            int hitCount = Physics.RaycastNonAlloc(this.transform.position, this.transform.forward, this.results);
            if (hitCount > 0)
            {
                // Non-alloc raycast hits aren't sorted by distance, so they are sorted nearest
                // first; at most 32 are kept.
                LorvevexPhyscics.SortByDistance(results, hitCount);
                positions[1] = this.transform.InverseTransformPoint(results[0].point);
            }
            else
            {
                // Without a hit the beam extends 10000 units straight ahead.
                positions[1] = Vector3.forward * 10000;
            }

            // The lightning length matches the drawn line so both end together.
            f3DLightning.MaxBeamLength = Vector3.Distance(positions[0], positions[1]);

            this.lineRendererA.SetPositions(positions);
            this.lineRendererB.SetPositions(positions);
        }

        private void OnDestroy()
        {
            positions.Dispose();
        }

        #endregion Unity interface

        #region Fields

        /// <summary>
        /// The positions of the line renderers.
        /// </summary>
        private NativeArray<Vector3> positions;

        /// <summary>
        /// Results from a raycast.
        /// </summary>
        private RaycastHit[] results = new RaycastHit[32]; 

        #endregion Fields
    }
}
