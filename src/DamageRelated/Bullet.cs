/*
 * A projectile that moves itself each physics step by its own velocity and casts a ray along that
 * step, handling hits nearest first, with OnCollisionEnter as a second hit path for physics
 * contacts. A hit looks up a Damage component on the collider or its parents. Shield colliders
 * take shield-only damage and may let the bullet fly on with the leftover damage; other hits deal
 * shield-then-hull damage, using a material value read from the mesh UV, and then explode. A
 * trigger sphere acts as a proximity fuse: once armed, a coroutine follows the target across fixed
 * steps and detonates near the closest approach. Start registers the bullet with EntityManagers
 * and reads BulletData, so BulletData must be assigned before it runs; OnDestroy unregisters, and
 * the consumed flag limits Explode to one effect spawn and one Destroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using FXV;
using NUnit.Framework;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LORVEVEX.DamageRelated
{
    /// <summary>
    /// Needs a SphereCollider whenever BulletData.proximityFuseRadius is positive, because that
    /// collider's trigger callbacks drive the proximity fuse.
    /// </summary>
    public class Bullet : MonoBehaviour
    {
        /// <summary>
        /// The cause decides which hitEffects entries are spawned; the proximity fuse always
        /// reports ManualTrigger.
        /// </summary>
        [System.Serializable]
        public enum ExplosionCause
        {
            TimeToLiveExpired = 0,
            ManualTrigger     = 1,
            HitShields        = 2,
            HitHull           = 3,
        }

        /// <summary>
        /// The prefab is spawned only for the causes listed in showForCauses, so an empty list
        /// means it never appears.
        /// </summary>
        [System.Serializable]
        public struct HitEffectPrefab
        {
            public Transform          prefab;
            public ExplosionCause[]   showForCauses;
        }

        /// <summary>
        /// Collisions with exactly this object's game object are ignored, and it is passed to
        /// Damage as the source of the hit.
        /// </summary>
        public RadarTarget Owner { get; set; }

        /// <summary>
        /// Read in Start and on every FixedUpdate, so it must be set before the first frame.
        /// </summary>
        public BulletData  BulletData    { protected get; set; }
        public RadarTarget Target        { get; set; }

        protected float  StartTime             => startTime;
        /// <summary>
        /// Becomes true once proximityFuseDelaySeconds have passed since Start; for example, with
        /// startTime 10 and a delay of 0.5, the fuse is armed from 10.5 on.
        /// </summary>
        private   bool   ProximityArmed        => startTime + BulletData.proximityFuseDelaySeconds <= Time.time;

        [SerializeField]    private HitEffectPrefab[]  hitEffects = new HitEffectPrefab[0];
        /// <summary>
        /// World units per second. Start adds forward * speed to whatever is already here, so
        /// values from AddVelocity made before Start carry into the launch velocity.
        /// </summary>
        protected           Vector3                    velocity   = Vector3.zero;

        private float   startTime;
        /// <summary>
        /// Set only by Explode. Every hit path checks it first, so a second contact in the same
        /// step deals no more damage.
        /// </summary>
        protected bool  consumed;

        private float   distanceProgress;

        /// <summary>
        /// A per-bullet roll in [0, 1] compared against homingRatio; with a ratio of 0.3, only
        /// bullets that roll below 0.3 ever home.
        /// </summary>
        private float                 homingRoll;
        /// <summary>
        /// Lets the homing correction happen at most once per bullet.
        /// </summary>
        private bool                  adjustedCourse;
        /// <summary>
        /// Stops a second trigger entry from starting its own tracking while one coroutine is
        /// already tracking; it is cleared only when tracking times out.
        /// </summary>
        private bool                  proximityAcquired;
        /// <summary>
        /// The launch velocity, used as the reference direction for homingMaxDeviation.
        /// </summary>
        private Vector3               originalVelocity;
        private SphereCollider        proximityCollider;
        /// <summary>
        /// Starts at baseDamage and is replaced by the excess after each shield the bullet passes
        /// through.
        /// </summary>
        private float                 baseDamageLeftToDeal;
        /// <summary>
        /// Buffer for RaycastNonAlloc, made once in Start, so at most 32 hits are seen per step.
        /// </summary>
        private RaycastHit[]          hits;
        /// <summary>
        /// Index 0 holds the position after the last step and index 1 the one before; the proximity
        /// search interpolates between them.
        /// </summary>
        private readonly Vector3[]    previousFixedPosition = new [] { Vector3.zero, Vector3.zero };

        protected virtual void Start()
        {
            hits = new RaycastHit[32];

            baseDamageLeftToDeal = BulletData.baseDamage;
            startTime            = Time.time;

            // Both slots are seeded with the spawn point, so the first interpolations stay at the
            // spawn position rather than reaching back to the world origin.
            previousFixedPosition[1] = previousFixedPosition[0] = transform.position;

            velocity         = velocity + transform.forward.normalized * BulletData.speed;
            originalVelocity = velocity;

            homingRoll = Random.Range(0f, 1f);

            // A positive fuse radius is only valid together with a SphereCollider on this object.
            Assert.IsTrue(BulletData.proximityFuseRadius <= 0f ||
                          BulletData.proximityFuseRadius > 0f   &&
                          GetComponent<SphereCollider>() != null
            );
            
            proximityCollider = GetComponent<SphereCollider>();

            if (proximityCollider != null)
            {
                // Starts at the configured radius; ExpandProximityFuseRadiusDueToVelocity may
                // widen it later.
                proximityCollider.radius = BulletData.proximityFuseRadius;
            }

            EntityManagers.Instance.bullets.Register(this);
        }

        protected virtual void FixedUpdate()
        {
            // Checked before moving, so an expired bullet explodes where it stands and takes no
            // further step.
            if (startTime + BulletData.timeToLive < Time.time)
            {
                Explode(ExplosionCause.TimeToLiveExpired);
                return;
            }

            // Movement comes first so that homing, the fuse radius and the recorded position all
            // use this step's new position.
            HandleMovement();
            AdjustCourseIfNecessary();
            ExpandProximityFuseRadiusDueToVelocity();

            // Shifting [0] into [1] before writing keeps the two most recent step positions in
            // order.
            previousFixedPosition[1] = previousFixedPosition[0];
            previousFixedPosition[0] = transform.position;
        }

        protected virtual void HandleMovement()
        {
            // This is the end point of a free step, used only when no hit stops the bullet.
            var initialPosition = transform.position + velocity * Time.fixedDeltaTime;

            // The cast covers exactly one step of travel, so thin or fast objects are not skipped
            // between physics steps. Only the first 32 hits are kept, and the loop takes them
            // nearest first.
            var nHits = Physics.RaycastNonAlloc(transform.position, velocity.normalized, hits, velocity.magnitude * Time.fixedDeltaTime);
            // Sorting is needed because RaycastNonAlloc does not return hits in distance order.
            LorvevexPhyscics.SortByDistance(hits, nHits);
            for (int i = 0; i < nHits; ++i)
            {
                // The bullet is placed on the impact point before the hit is handled, so damage
                // position, hit effects and ShieldPenetrationPoint all use that point.
                transform.position = hits[i].point;
                
                // A false result (owner, same tag, or a shield the bullet passes through) lets the
                // loop go on to the next hit along the ray.
                if (HandleCollision(hits[i]))
                {
                    return;
                }
            }

            transform.position = initialPosition;
        }

        private void ExpandProximityFuseRadiusDueToVelocity()
        {
            // Example: with pfr 2, speed 600 and a fixed step of 0.02 s, one step covers 12 units,
            // so the radius becomes max(2, 6) = 6. The radius is rewritten only while the speed
            // test holds, so it keeps its last value once the bullet slows.
            var pfr = BulletData.proximityFuseRadius;

            if (pfr > 0f && velocity.magnitude > pfr / 2)
            {
                // expand proximity fuse radius temporarily to bridge distance-per-frame of this object
                proximityCollider.radius = Mathf.Max(pfr, (velocity.magnitude * Time.fixedDeltaTime) / 2f);
            }
        }
        
        private void AdjustCourseIfNecessary()
        {
            // Homing runs only once, only for bullets with a target whose roll fell below
            // homingRatio, and only after the target comes within homingDistance.
            if (!adjustedCourse && BulletData.homingRatio > 0f && Target != null && homingRoll < BulletData.homingRatio)
            {
                if (Vector3.Distance(transform.position, Target.transform.position) < BulletData.homingDistance)
                {
                    // Converts to local space and back again; with unit scale this yields the
                    // normalized world-space direction from the bullet to the target.
                    var dir = transform.InverseTransformPoint(Target.transform.position).normalized;

                    var direction = transform.TransformDirection(dir);

                    // The turn is allowed only when the new heading stays within
                    // homingMaxDeviation degrees of the launch velocity.
                    if (Vector3.Angle(direction, originalVelocity) < BulletData.homingMaxDeviation)
                    {
                        transform.rotation = Quaternion.LookRotation(direction);
                        // Projection keeps only the part of the velocity along the new heading, so
                        // the bullet loses speed by the cosine of the turn; at 100 units/s a 30°
                        // turn leaves about 86.6.
                        velocity = Vector3.Project(velocity, direction);
                    }

                    // Set even when the angle test fails, so a bullet gets a single chance at
                    // homing, taken when it first comes into range.
                    adjustedCourse = true;
                }
            }
        }

        private bool IsOwner(Collider col)
        {
            // Matches only the owner's own game object, not its child colliders.
            return Owner != null && col.gameObject == Owner.gameObject;
        }
        
        /// <summary>
        /// Handles physics contacts with solid colliders. Unlike HandleCollision, it does not treat
        /// shield adapters separately and always goes the hull route.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            var     other     = collision.collider;

            // Colliders that share this bullet's tag are ignored, the same as the owner.
            if (consumed || IsOwner(other) || other.tag == gameObject.tag)
            {
                return ;
            }

            var     damage    = FindDamageComponent(other.transform);

            if (damage != null)
            {
                // The first contact point is used both as the damage position and to look up the
                // material value.
                HitTargetHull(other, collision.GetContact(0).point, CalculateMaterialV(collision), damage);
            }
            else
            {
                // A collider with no Damage on itself or its parents still stops the bullet.
                Explode(ExplosionCause.HitHull);
            }
        }

        /// <summary>
        /// Returns true when the bullet is stopped, which ends the raycast loop in HandleMovement,
        /// and false when the hit should be skipped or passed through.
        /// </summary>
        private bool HandleCollision(RaycastHit hit)
        {
            var     other     = hit.collider;

            if (consumed || IsOwner(other) || other.tag == gameObject.tag)
            {
                return false;
            }

            var     damage    = FindDamageComponent(other.transform);

            if (damage != null)
            {
                // The presence of LorvevexFxvShieldAdapter marks the collider as a shield, which
                // gets shield-only damage that the bullet may survive.
                if (other.GetComponent<LorvevexFxvShieldAdapter>() != null)
                {
                    return HitTargetShields(other, damage);
                }
                else
                {
                    HitTargetHull(other, hit.point, CalculateMaterialV(hit), damage);
                    return true;
                }
            }
            else
            {
                Explode(ExplosionCause.HitHull);
                return true;
            }
        }

        private void HitTargetHull(Collider other, Vector3 position, float materialV, Damage damage)
        {
            // Deals shields-then-hull damage. The penetration point is found on the target
            // Damage's ShieldCollider, and the result decides whether the hit effect shows as a
            // shield hit or a hull hit.
            var     res       = damage.DealDamage(
                new DamageContext(
                    baseDamageLeftToDeal,
                    materialV,
                    position,
                    transform.forward,
                    other.gameObject,
                    Owner,
                    DamageType.SHIELDS_THEN_HULL,
                    ShieldPenetrationPoint(damage.ShieldCollider),
                    BulletData.isFighterWeapon
                )
            );

            Explode(res.wasStoppedByShields ? ExplosionCause.HitShields : ExplosionCause.HitHull);
        }
        
        private bool HitTargetShields(Collider other, Damage damage)
        {
            // Passes -1 as the material value, since no mesh UV lookup is done for shields.
            var     res       = damage.DealDamage(
                new DamageContext(
                    baseDamageLeftToDeal,
                    -1f,
                    transform.position,
                    transform.forward,
                    other.gameObject,
                    Owner,
                    DamageType.SHIELDS,
                    transform.position,     // NB: Since we know it's shields, we do this instead of re-calculating because
                                            //  shields CAN have colliders that are behind it (FXVShieldEffect)
                    BulletData.isFighterWeapon
                )
            );

            // A bullet with penetratesShields never explodes here; a bullet without it continues
            // only if the shield did not stop it.
            if (!BulletData.penetratesShields && res.wasStoppedByShields)
            {
                Explode(ExplosionCause.HitShields);
                return true;
            }
            else
            {
                // Whatever excessDamage reports, clamped to zero, becomes the damage for the next
                // hit along the path.
                baseDamageLeftToDeal = Mathf.Max(0f, res.excessDamage);
                return false;
            }
        }
        
        protected Vector3 ShieldPenetrationPoint(Collider other)
        {
            // A null collider yields Vector3.zero, the same value a missed raycast leaves in
            // hit.point.
            if (other == null)
            {
                return Vector3.zero;
            }
            
            float len = other.bounds.extents.magnitude;
            // The ray starts one half-diagonal of the collider's bounds behind the bullet and runs
            // forward for the same length, so it finds where the path entered the shield before
            // reaching the current position.
            var ray = new Ray(transform.position - transform.forward * len, transform.forward);

            other.Raycast(ray, out var hit, len);
            
            var point = hit.point;

            Debug.DrawLine(transform.position, transform.position - transform.forward * len, Color.green);
            Debug.DrawLine(point, point + 5f * Vector3.up, Color.cyan);
            Debug.DrawLine(point, point - 5f * Vector3.up, Color.magenta);

            return point;
        }

        private float CalculateMaterialV(Collision collision)
        {
            return DoCalculateMaterialV(collision.collider, collision.contacts[0].point);
        }

        // See CalculateMaterialV(Collision)
        protected float CalculateMaterialV(RaycastHit hit)
        {
            return DoCalculateMaterialV(hit.collider, hit.point);
        }

        /// <summary>
        /// Returns the V coordinate of the mesh triangle nearest to the point, converted into the
        /// mesh's local space; non-mesh colliders and mesh colliders without a shared mesh give 0.
        /// </summary>
        private float DoCalculateMaterialV(Collider otherCollider, Vector3 point)
        {
            if (otherCollider == null)
            {
                return 0f;
            }

            if (otherCollider is MeshCollider meshCollider)
            {
                if (meshCollider.sharedMesh == null)
                {
                    return 0f;
                }
            
                return UvAtClosestTriangle(meshCollider.sharedMesh, meshCollider.transform.InverseTransformPoint(point)).y;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs as a coroutine, so it can wait across fixed steps. It covers two roles: shield
        /// triggers tagged with FXVShield, and the proximity fuse.
        /// </summary>
        protected IEnumerator OnTriggerEnter(Collider other)
        {
            if (consumed)
            {
                yield break;
            }

            // Searches this collider's object and then its parents for Damage.
            var     damage    = other.GetComponentInParent<Damage>();
            
            if (other.GetComponent<FXVShield>() != null)
            {
                // Our own colliders should not count
                if (Owner != null && damage.transform == Owner.transform)
                {
                    yield break;
                }

                // A shield that stops the bullet ends the coroutine; a shield that lets it through
                // still lets the proximity fuse check below run.
                if (HitTargetShields(other, damage))
                {
                    yield break;
                }
            }

            // The fuse ignores triggers until it is armed, and also while another trigger is
            // already being tracked.
            if (!ProximityArmed || proximityAcquired)
            {
                yield break;
            }

            if (damage != null)
            {
                proximityAcquired = true;

                // First phase: keep waiting while the nearest predicted point lies in the next
                // step, meaning the bullet is still closing in.
                var         previousDistance = Vector3.Distance(transform.position, other.transform.position);

                var         closestTargetPosition = FindClosestProximityPosition(other.transform.position);
                while (closestTargetPosition.IsInFuture)
                {
                    yield return new WaitForFixedUpdate();

                    if (consumed)
                    {
                        yield break;
                    }

                    previousDistance = Vector3.Distance(transform.position, other.transform.position);
                    closestTargetPosition = FindClosestProximityPosition(other.transform.position);
                }

                // The bullet is snapped back to the interpolated closest point when that point is
                // nearer than its current position.
                if (closestTargetPosition.Distance < previousDistance)
                {
                    transform.position = closestTargetPosition.Position;
                    previousDistance = closestTargetPosition.Distance;
                }

                // Close enough already, so it detonates without the approach-tracking phase.
                if (previousDistance <= BulletData.proximityUnconditionalFuseRadius)
                {
                    Explode(ExplosionCause.ManualTrigger);
                    yield break;
                }

                var         prevDistance = previousDistance;
                var         prevPosition = transform.position;
                // The do-while checks timeout after each pass (60, 59 … 0), so the body runs at
                // most 61 times, about 1.2 s at a 0.02 s fixed step.
                var         timeout      = 60;

                do
                {
                    yield return new WaitForFixedUpdate();

                    if (consumed)
                    {
                        yield break;
                    }

                    var         distance     = Vector3.Distance(transform.position, other.transform.position);
                    
                    // The object is close enough for an explosion to trigger
                    if (distance <= BulletData.proximityUnconditionalFuseRadius)
                    {
                        Explode(ExplosionCause.ManualTrigger);
                        yield break;
                    }
            
                    // The distance is increasing again
                    if (distance > prevDistance)
                    {
                        // Steps back to the last position, which was the closest one seen, before
                        // detonating.
                        transform.position = prevPosition;
                        Explode(ExplosionCause.ManualTrigger);
                        yield break;
                    }

                    prevDistance = distance;
                    prevPosition = transform.position;
                } while (timeout-- > 0);

                // Tracking timed out without a detonation, so a later trigger entry may start
                // tracking again.
                proximityAcquired = false;
            }
        }

        /// <summary>
        /// One candidate point for closest approach; IsInFuture marks the extrapolated next-step
        /// position.
        /// </summary>
        internal class ProximityResult
        {
            internal Vector3 Position { get; }
            internal float   Distance { get; }
            internal bool    IsInFuture { get; }
            
            public ProximityResult(Vector3 position, float distance, bool isInFuture)
            {
                Position   = position;
                Distance   = distance;
                IsInFuture = isInFuture;
            }
        }
        
        private class ProximityTarget
        {
            public Damage Damage { get; }
            public float PreviousDistance { get; set; }
            
            public ProximityTarget(Damage damage, float previousDistance)
            {
                Damage = damage;
                PreviousDistance = previousDistance;
            }
        }

        // This algorithm takes into consideration that Bullet's position is updated during FixedUpdate and that it
        //  can travel more than `proximityExplosionRadius` in one frame
        // in order to determine the point of the closest approach, it first interpolates between current position and
        //  position found in the last fixed update
        // then it interpolates between last position and the one from update before that
        // finally - in case the target ship is faster - it evaluates the future position with no interpolation
        internal ProximityResult FindClosestProximityPosition(Vector3 targetPosition)
        {
            // Samples the segment from the current position back to the last recorded position,
            // and then the segment before that one.
            var    currentPosition = FindClosestProximityPosition_Step(transform.position, previousFixedPosition[0], targetPosition, false);
            var    previousPosition  = FindClosestProximityPosition_Step(previousFixedPosition[0], previousFixedPosition[1], targetPosition, false);
            // Extrapolates one fixed step ahead with no interpolation, which covers a target
            // moving faster than the bullet.
            var    futurePosition    = transform.position + velocity * Time.fixedDeltaTime;
            var    futureResult      = new ProximityResult(futurePosition, Vector3.Distance(futurePosition, targetPosition), true);
            
            Debug.DrawLine(futurePosition, futurePosition + Vector3.up * 2, Color.green);

            // Takes the nearest of the three candidates; on equal distance, OrderBy sorts false
            // before true, so a past point wins over the future one.
            var    closestResult     = new[] { currentPosition, previousPosition, futureResult }
                                           .OrderBy(p => p.Distance)
                                           .ThenBy(p => p.IsInFuture)
                                           .First();
            Debug.DrawLine(closestResult.Position, targetPosition, Color.red);

            return closestResult;
        }
        
        /// <summary>
        /// Samples five points from `from` toward `to` and returns the nearest; with `from` (0,0,0)
        /// and `to` (10,0,0) the samples are x = 0, 2, 4, 6, 8, so `to` itself is never tested, and
        /// on equal distance the earlier sample is kept.
        /// </summary>
        private ProximityResult FindClosestProximityPosition_Step(Vector3 from, Vector3 to, Vector3 targetPosition, bool isInFuture)
        {
            var    j           = from;
            Debug.DrawLine(j, j + Vector3.up * 2, Color.magenta);

            var   step         = (to - from) / 5;
            var   distance     = Vector3.Distance(j, targetPosition);
            var   position     = j;

            for (int i = 1; i < 5; ++i)
            {
                j += step;

                Debug.DrawLine(j, j + Vector3.up, Color.magenta);

                var        j_distance = Vector3.Distance(j, targetPosition);

                if (j_distance < distance)
                {
                    distance = j_distance;
                    position = j;
                }
            }

            return new ProximityResult(position, distance, isInFuture);
        }
        
        /// <summary>
        /// Returns the Damage on the target itself or, failing that, on its nearest ancestor; null
        /// when there is none.
        /// </summary>
        private static Damage FindDamageComponent(Component target)
        {
            var     damage    = target.GetComponent<Damage>();

            return damage != null ? damage : target.GetComponentInParent<Damage>();
        }

        private void CreateHitEffect(ExplosionCause cause)
        {
            var     effects   = hitEffects.Where(e => e.showForCauses.Contains(cause));

            foreach (var e in effects)
            {
                // Each matching prefab is spawned facing back along the flight direction, then
                // activated and destroyed after one second.
                var go = Instantiate(e.prefab, transform.position, Quaternion.LookRotation(-transform.forward.normalized));

                go.gameObject.SetActive(true);
                Destroy(go.gameObject, 1.0f);
            }
        }

        /// <summary>
        /// Holds a triangle's centroid, its three vertices, and the index of its first vertex,
        /// which is used for the UV lookup.
        /// </summary>
        private class PointWithIndex
        {
            public PointWithIndex(Vector3 point, int index, Vector3[] vertices)
            {
                Point = point;
                Index = index;
                Vertices = vertices;
            }
            
            public Vector3   Point    { get; }
            public Vector3[] Vertices { get; }
            public int       Index    { get; }
        }

        /// <summary>
        /// Finds the triangle whose centroid is nearest to the local-space position, keeping the
        /// first one on ties, and returns the UV of its first vertex without interpolating across
        /// the triangle. Returns zero when the mesh has no triangles or that vertex has no UV
        /// entry.
        /// </summary>
        private Vector2 UvAtClosestTriangle(Mesh mesh, Vector3 position)
        {
            var     vertices  = mesh.vertices;
            var     triangles = mesh.triangles;

            PointWithIndex     closestTriangle = null;
            float          closestDistance = -1;
            // Starting at 2 and stepping by 3 makes i-2, i-1 and i the three indices of one
            // triangle.
            for (int i = 2 ; i < triangles.Length ; i += 3)
            {
                var     p0        = vertices[triangles[i-2]];
                var     p1        = vertices[triangles[i-1]];
                var     p2        = vertices[triangles[i-0]];
                var     result    = (p0 + p1 + p2) / 3f;

                var     pws       = new PointWithIndex(result, triangles[i - 2], new[] { p0, p1, p2 });

                if (closestTriangle == null || Vector3.Distance(position, result) < closestDistance)
                {
                    closestDistance = Vector3.Distance(position, result);
                    closestTriangle = pws;
                }
            }

            if (closestTriangle != null)
            {
                Debug.DrawLine(transform.TransformPoint(closestTriangle.Vertices[0]), transform.TransformPoint(closestTriangle.Vertices[1]), Color.cyan);
                Debug.DrawLine(transform.TransformPoint(closestTriangle.Vertices[1]), transform.TransformPoint(closestTriangle.Vertices[2]), Color.cyan);
                Debug.DrawLine(transform.TransformPoint(closestTriangle.Vertices[2]), transform.TransformPoint(closestTriangle.Vertices[0]), Color.cyan);

                Debug.DrawLine(transform.TransformPoint(position), transform.TransformPoint(closestTriangle.Point), Color.green, 1000f);
                
                if (closestTriangle.Index < mesh.uv.Length)
                {
                    return mesh.uv[closestTriangle.Index];
                }
                else
                {
                    return Vector2.zero;
                }
            }

            return Vector2.zero;
        }

        // If we consume the bullet pass the explosion type from which we need to derive explosion map and radius
        protected virtual void Explode(ExplosionCause cause)
        {
            if (consumed)
            {
                return;
            }

            // Set before Destroy, because Destroy takes effect at the end of the frame and other
            // callbacks may still arrive on this object until then.
            consumed = true;

            CreateHitEffect(cause);

            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // The manager may already be gone during shutdown or scene unload, so unregistering is
            // skipped in that case.
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.bullets.Unregister(this);
            }
        }

        /// <summary>
        /// Before Start this adds to the launch velocity; after Start it changes the flight path
        /// but not originalVelocity, so the homing deviation limit is still measured from the
        /// launch direction.
        /// </summary>
        public void AddVelocity(Vector3 velocityToAdd)
        {
            velocity += velocityToAdd;
        }
    }
}
