/*
 * Checks a straight warp path for obstacles in two passes and reports the first one found. A
 * raycast from start to destination finds colliders; then points every 500 units along the path
 * are probed for special conditions that forbid warp and for gravity sources whose g-force there
 * exceeds 0.5. With nothing found, the result is NO_OBSTACLE with a zero position and a null
 * transform.
 */
using System.Linq;
using LORVEVEX.OuterSpace;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    public struct WarpObstacleResult
    {
        public Vector3 position;
        public Transform transform;
        public ObstacleResult result;
        /// <summary>
        /// Readable summary of the result, naming the enum value, the transform and the position.
        /// </summary>
        public string DebugName => $"{System.Enum.GetName(typeof(ObstacleResult), result)} transform={(transform == null ? "null" : transform.name)} position={position}";
    }

    public static class WarpObstacleFinder
    {
        public static WarpObstacleResult FindObstacleForWarp(Transform transform, Vector3 startingPoint, Vector3 destination, float mass, float inertiaCompensatorPower)
        {
            Vector3 directionNormalized = (destination - startingPoint).normalized;
            float distance = Vector3.Distance(startingPoint, destination);
            // RaycastNonAlloc fills at most these 32 slots, so any further hits along the path are
            // not seen.
            var raycastHits = new RaycastHit[32];
            int hitCount = Physics.RaycastNonAlloc(startingPoint, directionNormalized, raycastHits, distance);
            // Sorting makes the loop return the nearest hit that qualifies rather than an
            // arbitrary one.
            LorvevexPhyscics.SortByDistance(raycastHits, hitCount);
            for (int i = 0; i < hitCount; i++)
            {
                Transform hitObjectTransform = raycastHits[i].collider.gameObject.transform;
                // Skips colliders on the Ignore Raycast layer, colliders under the warping ship's
                // own transform, and objects within 100 units of the destination.
                if (hitObjectTransform.gameObject.layer == LayerMask.NameToLayer("Ignore Raycast") || hitObjectTransform.allParents().Contains(transform) || Vector3.Distance(hitObjectTransform.position, destination) < 100)
                {
                    continue;
                }

                return new WarpObstacleResult
                {
                    result = ObstacleResult.RAYCAST_HIT,
                    transform = hitObjectTransform,
                    position = hitObjectTransform.position
                };
            }
            Debug.DrawLine(startingPoint, destination, Color.red);

            Vector3 currentProbingPoint = startingPoint;
            var step = directionNormalized * 500;
            // Probes start at the starting point and stop before the destination: for a distance
            // of 1200 they fall at 0, 500 and 1000. A zero distance probes nothing.
            while (distance > 0)
            {
                SpecialConditions specialConditionsHere = SpecialConditions.SpecialConditionsForPoint(currentProbingPoint).FirstOrDefault(sc => sc.forbidWarp);
                if (specialConditionsHere != null)
                {
                    return new WarpObstacleResult
                    {
                        result = ObstacleResult.SC_FORBIDS_WARP,
                        transform = specialConditionsHere.transform,
                        position = currentProbingPoint
                    };
                }
                
                // The threshold test depends on the ship's mass and inertia compensator power,
                // which are passed on to GForceAt.
                GravitySource forbiddenGravitySource = EntityManagers.Instance.gravitySources.All().FirstOrDefault(gs => gs.GForceAt(currentProbingPoint, mass, inertiaCompensatorPower) > 0.5f);
                if (forbiddenGravitySource != null)
                {
                    return new WarpObstacleResult
                    {
                        result = ObstacleResult.GRAVITY,
                        position = currentProbingPoint,
                        transform = forbiddenGravitySource.transform
                    };
                }

                currentProbingPoint += step;
                distance -= 500;
            }

            return new WarpObstacleResult
            {
                result = ObstacleResult.NO_OBSTACLE
            };
        }
    }
}
