/*
 * Pulls the registered gravity drains toward this rigidbody with an inverse-square force that is
 * zero beyond the serialized radius. Each frame, Update recomputes one force per drain from the
 * EntityManagers drain registry. Each physics step, FixedUpdate applies the cached forces as
 * impulses, so the applied force can lag the drain's position by up to a frame. Registration with
 * the source registry waits in Start until EntityManagers exists and is undone on destruction.
 */
using System.Collections;
using System.Collections.Generic;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.OuterSpace
{
    /// <summary>
    /// A gravity source acts on gravity drains.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class GravitySource : MonoBehaviour
    {
        [SerializeField]
        private float radius;
        
        private Rigidbody myRigidBody;
        private readonly Dictionary<GravityDrain, Vector3> gravForcePerDrain = new Dictionary<GravityDrain, Vector3>();

        public const float G = 10f;
        public const float MAGIC = 50f;

        private void Awake()
        {
            myRigidBody = GetComponent<Rigidbody>();
        }

        private void OnDestroy()
        {
            if (EntityManagers.Instance)
            {
                EntityManagers.Instance.gravitySources.Unregister(this);
            }
        }

        private IEnumerator Start()
        {
            while (EntityManagers.Instance == null)
            {
                yield return new WaitForEndOfFrame();
            }
            EntityManagers.Instance.gravitySources.Register(this);
        }

        private void Update()
        {
            // Clearing drops drains that have left the registry since the last frame, so
            // FixedUpdate pushes only current ones.
            gravForcePerDrain.Clear();
            foreach (var drain in EntityManagers.Instance.gravityDrains.All())
            {
                var force = GravForceAt(drain.Rigidbody.transform.position, drain.Rigidbody.mass);
                gravForcePerDrain.TryAdd(drain, force);
                gravForcePerDrain[drain] = force;
            }
        }

        private void FixedUpdate()
        {
            foreach (var gravitation in gravForcePerDrain)
            {
                // A drain destroyed since the last Update compares equal to null under Unity's
                // object equality, so it is skipped until the next rebuild removes it.
                if (gravitation.Key == null)
                {
                    continue;
                }
                gravitation.Key.Rigidbody.AddForce(gravitation.Value, ForceMode.Impulse);
            }
        }

        /// <returns>The gravitational force vector at target position. </returns>
        public Vector3 GravForceAt(Vector3 pos, float othersMass)
        {
            // The direction points from pos toward this source, and the magnitude is G·m1·m2/d².
            // For example, masses 2 and 5 at distance 10 give 10·2·5/100 = 1.
            var direction = (transform.position - pos).normalized;
            var distance = Vector3.Distance(pos, transform.position);

            if (distance > radius)
            {
                return Vector3.zero;
            }
            
            var force = direction * (G * othersMass * myRigidBody.mass / (distance * distance));

            return force;
        }

        public bool IsPointInside(Vector3 point)
        {
            var distToPoint = Vector3.Distance(transform.position, point);
            return distToPoint <= radius;
        }


        /// <summary>
        /// Turns the pull into an acceleration (force divided by mass) and divides that by the
        /// compensator power. A non-positive power returns 0 rather than being used as a divisor.
        /// </summary>
        public float GForceAt(Vector3 position, float mass, float inertiaCompensatorPower)
        {
            if (inertiaCompensatorPower <= 0f)
            {
                return 0f;
            }
            
            var gravForce = GravForceAt(position, mass);
            return gravForce.magnitude / mass / inertiaCompensatorPower;
        }
    }
}
