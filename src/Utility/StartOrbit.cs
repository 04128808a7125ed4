/*
 * On Start, calls Steering.enterOrbit when a Steering component is present, then gives this
 * Rigidbody a circular-orbit velocity around refBody, which must be assigned.
 */
using UnityEngine;
using LORVEVEX.ShipSystems;

namespace LORVEVEX.Utility
{
    public class StartOrbit : MonoBehaviour
    {

        public Rigidbody refBody;

        void Start()
        {
            if(GetComponent<Steering>() != null)
            {
                GetComponent<Steering>().enterOrbit();
            }

            GetComponent<Rigidbody>().velocity = orbitVelocity(refBody.position, transform.position, refBody.mass);
        }

        public static Vector3 orbitDirection(Vector3 refBodyPosition, Vector3 orbitingBodyPosition){
            Vector3 objectToStarDirectionVector = (refBodyPosition - orbitingBodyPosition).normalized;

            Vector3 startOfOrbitTrajectoryDirection = new Vector3(0, 1, 0);

            // Turning the unit vector toward the reference body 90 degrees about world up gives a
            // tangent; coincident positions yield a zero vector.
            return (Quaternion.AngleAxis(90, startOfOrbitTrajectoryDirection) * objectToStarDirectionVector).normalized;
        }

        public static Vector3 orbitVelocity(Vector3 refBodyPosition, Vector3 orbitingBodyPosition, float refBodyMass) {
            float distanceToCenterMass = Vector3.Distance(orbitingBodyPosition, refBodyPosition);

            Vector3 direction = orbitDirection(refBodyPosition, orbitingBodyPosition);

            // Has the form sqrt(k·M/r) with k = 10·50 = 500: a mass of 10 at distance 1000 gives
            // sqrt(5) ≈ 2.24.
            float speed = Mathf.Sqrt((10 * refBodyMass * 50) / distanceToCenterMass);

            Vector3 velocity = speed * direction;

            return velocity;
        }
    }
}
