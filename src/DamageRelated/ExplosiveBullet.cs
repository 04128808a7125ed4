/*
 * Adds area damage to a bullet's explosion. First, candidate colliders are filtered by distance,
 * shield adapter, Damage owner and mesh type. Next, rays are cast from the bullet to the centre of
 * each triangle of each candidate mesh. The explosion damage is then split evenly over every ray
 * that found a first non-shield hit. Each share falls off with distance and is summed per target
 * collider, and each collider with a non-zero total gets one DealDamage call.
 */
using System.Collections.Generic;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.DamageRelated
{
    public class ExplosiveBullet : Bullet
    {
        [SerializeField] private ColliderCollector colliderCollector;
        public ColliderCollector ColliderCollector { set => colliderCollector = value; }

        protected override void Explode(ExplosionCause cause)
        {
            // The consumed guard keeps a second Explode call from dealing the area damage twice.
            if (consumed)
            {
                return;
            }
            DoExplode();
            base.Explode(cause);
        }

        private void DoExplode()
        {
            // At most 32 hits per ray are stored, and any further hits are dropped.
            RaycastHit[] rayCastHitsResult = new RaycastHit[32];
            var potentialHits = new List<RaycastHit>();
            
            var explosionData =
                new Dictionary<Collider, ExplosionData>();
            
            foreach (var potentialTarget in colliderCollector.Colliders)
            {
                // The cheap distance check comes first. The bounds check then keeps large targets
                // whose surface lies within the radius plus 5, even when the target's own distance
                // is greater than the radius.
                if (transform.DistanceTo(potentialTarget) > BulletData.explosionRadius)
                {
                    if (transform.DistanceTo(potentialTarget.bounds.ClosestPoint(transform.position)) >
                        BulletData.explosionRadius + 5f)
                    {
                        continue;
                    }
                }

                // Shield colliders are never targets. Lines cast later also look past them to the
                // hull behind.
                if (potentialTarget.GetComponent<LorvevexFxvShieldAdapter>() != null)
                {
                    continue;
                }

                // The nearest Damage in the parents owns this collider's damage.
                var damage = potentialTarget.transform.GetYoungestComponentInParents<Damage>();
                if (damage == null)
                {
                    continue;
                }

                // Only mesh colliders have triangles to sample, so other collider types take no
                // explosion damage.
                var meshCollider = potentialTarget as MeshCollider;
                if (meshCollider == null)
                {
                    continue;
                }

                var triangles = meshCollider.sharedMesh.triangles;
                var vertices = meshCollider.sharedMesh.vertices;
                Ray ray = new Ray();
                
                var sourceOfRay = transform.position;
                
                // The entry exists before any ray is cast. A target that no ray reaches keeps a
                // DamageValue of 0 and is skipped in the second pass.
                explosionData[potentialTarget] = new ExplosionData { Damage = damage, DamageValue = 0.0f};

                for (int idx = 0; idx < triangles.Length; idx += 3)
                {
                    // The triangle's centroid, converted from mesh space to world space, is the
                    // point each ray aims at.
                    Vector3 triangleSample = potentialTarget.transform.TransformPoint(new Vector3(
                        (vertices[triangles[idx]].x + vertices[triangles[idx + 1]].x + vertices[triangles[idx + 2]].x) / 3f,
                        (vertices[triangles[idx]].y + vertices[triangles[idx + 1]].y + vertices[triangles[idx + 2]].y) / 3f,
                        (vertices[triangles[idx]].z + vertices[triangles[idx + 1]].z + vertices[triangles[idx + 2]].z) / 3f));
                    ray.direction = transform.Towards(triangleSample);
                    ray.origin = sourceOfRay;

                    // The 0.1 margin lets the ray reach a surface lying exactly at the sample
                    // point.
                    float distanceNeeded = transform.DistanceTo(triangleSample) + 0.1f;
                    if (distanceNeeded > BulletData.explosionRadius)
                    {
                        Debug.DrawRay(ray.origin, ray.direction * distanceNeeded, Color.yellow);
                        continue;
                    }

                    int hasResult = Physics.RaycastNonAlloc(ray, rayCastHitsResult, distanceNeeded);
                    if (hasResult > 0)
                    {
                        // RaycastNonAlloc does not order its results, so they are sorted to make
                        // the loop below see the nearest hit first.
                        LorvevexPhyscics.SortByDistance(rayCastHitsResult, hasResult);
                        for (int i = 0; i < hasResult; i++)
                        {
                            if (rayCastHitsResult[i].collider.GetComponent<LorvevexFxvShieldAdapter>() !=
                                null)
                            {
                                continue;
                            }

                            // Only the first non-shield hit along each ray counts, and the target
                            // keeps the last such hit on itself for its contact point and direction.
                            potentialHits.Add(rayCastHitsResult[i]);
                            // A hit on another collider still counts toward the split but credits
                            // only the collider it hit.
                            if (rayCastHitsResult[i].collider == potentialTarget)
                            {
                                explosionData[potentialTarget].Hit = rayCastHitsResult[i];
                                explosionData[potentialTarget].Direction = ray.direction;
                            }
                            Debug.DrawLine(ray.origin, rayCastHitsResult[i].point, Color.magenta);
                            break;
                        }
                    }
                    else
                    {
                        Debug.DrawRay(ray.origin, ray.direction * distanceNeeded, Color.white);
                    }
                }
            }

            // by distributing the damage for each raycast, we can ensure that the result shape of an explosion depends
            // on the difference in armor of a target.
            float distributedDamagePerHit = BulletData.explosionDamage / potentialHits.Count;
            float total = 0.0f;

            // With no hits, the per-hit share above is a non-finite float. This loop then does
            // nothing, so every target keeps zero.
            foreach (var hit in potentialHits)
            {
                // Shares landing on colliders that were never accepted as targets are left out of
                // the damage.
                if (!explosionData.ContainsKey(hit.collider))
                {
                    continue;
                }

                explosionData[hit.collider].DamageValue += DamageAtDistance(distributedDamagePerHit,
                        BulletData.explosionRadius, hit.distance);
            }
            
            // we need a second pass because shields are worked out late into the chain the first pass is mostly used to
            // set up the actual hulls to do damage to...
            foreach (var kvp in explosionData)
            {
                // Each Damage may receive one call per collider that was hit, not one call for the
                // whole object.
                if (kvp.Value.DamageValue.isNearZero())
                {
                    continue;
                }
                var damage = kvp.Value.Damage;
                var hit = kvp.Value.Hit;
                damage.DealDamage(new DamageContext(damage: kvp.Value.DamageValue,
                        materialV: damage.materials.Length == 0 ? 0f : CalculateMaterialV(hit),
                        contactPoint: hit.point,
                        bulletDirection: kvp.Value.Direction,
                        attacker: Owner,
                        hitObject: hit.collider.gameObject,
                        damageType: DamageType.SHIELDS_THEN_HULL,
                        shieldPenetrationPoint: ShieldPenetrationPoint(hit.collider),
                        isFighterWeapon: BulletData.isFighterWeapon
                    )
                );
                total += kvp.Value.DamageValue;
            }
        }

        /// <summary>
        /// The result is damageAt0Distance times the square of (1 - distance / radius). For
        /// example, a share of 10 with a radius of 20 gives 2.5 at distance 10 and 0 at distance
        /// 20.
        /// </summary>
        private static float DamageAtDistance(float damageAt0Distance, float noDamageDistance, float actualDistance)
        {
            float ratio = damageAt0Distance / (noDamageDistance * noDamageDistance);
            float negativeRadius = -noDamageDistance;
            return ratio * Mathf.Pow(actualDistance + negativeRadius, 2f);
        }

        /// <summary>
        /// One entry per target collider holds its owning Damage, its last counted hit and ray
        /// direction, and its summed damage.
        /// </summary>
        class ExplosionData
        {
            // ReSharper disable once InconsistentNaming
            public Damage Damage;
            // ReSharper disable once InconsistentNaming
            public RaycastHit Hit;
            // ReSharper disable once InconsistentNaming
            public float DamageValue;
            // ReSharper disable once InconsistentNaming
            public Vector3 Direction;
        }
    }
}
