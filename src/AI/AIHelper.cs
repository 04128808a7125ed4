/*
 * Target selection and firing-line helpers for ship AI. FindTarget prefers an acquired hostile
 * that is attacking the ship, then the target of a current attack order, then the best new target.
 * New-target lists are built by DoFindNewTargets and kept in a static cache keyed by AI; per-call
 * filters are applied afterwards. The raycasting helpers share one static hit buffer, which every
 * raycast overwrites. WarpToTargetIfPossibleAndNecessary starts or cancels tactical warp based on
 * distance and heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.AI
{
    public static class AIHelper
    {
        /// <summary>
        /// Shared by every caller; RaycastNonAlloc records at most 32 hits in it, so any hits
        /// beyond that are not seen.
        /// </summary>
        private static RaycastHit[] hitInfos = new RaycastHit[32];
        /// <summary>
        /// Per-AI store of candidate target lists; the predicate passed on Get tests whether a
        /// cached list is non-empty.
        /// </summary>
        private static readonly TimeSensitiveCache<ShipAI, List<KnownObject>> FindNewTargetsCache = new TimeSensitiveCache<ShipAI, List<KnownObject>>(8f);

        /// <summary>
        /// Returns the nearest intact, unobstructed damageable child of the target. Falls back to
        /// the target's root transform when shields facing us still exceed our DPS, or when no such
        /// child exists.
        /// </summary>
        public static Transform FindPotentialWeakPoint(this ShipAI ai, KnownObject targetShip)
        {
            Damage damage = targetShip.RadarTarget.GetComponent<Damage>();
            // Shield is measured in the direction from the target toward us; e.g. 500 shield
            // against 120 DPS keeps aiming at the root.
            if (damage != null && damage.ShieldLeftInDirection(targetShip.RadarTarget.transform.LocalTowards(ai.transform)) > ai.Guns.DPS)
            {
                ai.trace("AIHelper", "not looking for weak points on " + targetShip.DebugName + " because shields are still up");
                return targetShip.RadarTarget.transform;
            }
            // The root's own Damage is excluded, and ToList runs the raycast filter once so Any
            // and First reuse its result.
            IEnumerable<Damage> potentiallyWeakPoints =
                targetShip.RadarTarget.GetComponentsInChildren<Damage>()
                .Where(d => !d.IsDestroyed && d.gameObject != targetShip.RadarTarget.gameObject)
                .Where(d => FindObstacleBetweenUsAndTarget(ai, d.transform, false) == null)
                .OrderBy(d => Vector3.Distance(ai.transform.position, d.transform.position))
                .ToList();

            return potentiallyWeakPoints.Any() ? potentiallyWeakPoints.First().transform : targetShip.RadarTarget.transform;
        }

        /// <summary>
        /// Returns the nearest collider blocking a ready barrel's shot at the target, or null when
        /// the target is hit first or nothing relevant lies within 2000 units. The first barrel
        /// with a relevant hit decides the result, and with no ready barrels the result is null.
        /// </summary>
        public static Transform FindObstacleBetweenUsAndTarget(this ShipAI ai, Transform target, bool projectFromGunBarrelsAsTheyAreOrientedNow = false)
        {
            foreach (Transform gunBarrel in ai.GetComponentInChildren<Guns>().gunsReadyToFire())
            {
                // With the flag set, every barrel is tested along the current firing direction
                // instead of straight at the target.
                Vector3 projectedVector = projectFromGunBarrelsAsTheyAreOrientedNow
                    ? ai.Guns.FiringDirection
                    : (target.position - gunBarrel.position).normalized;
                // Hits are sorted by distance, so "first obstacle" means the nearest one.
                int hitCount = Physics.RaycastNonAlloc(gunBarrel.position, projectedVector, hitInfos, 2000);
                LorvevexPhyscics.SortByDistance(hitInfos, hitCount);
                Debug.DrawRay(gunBarrel.position, projectedVector * 200, Color.green, -1f, true);
                for (int i = 0; i < hitCount; i++)
                {
                    Collider currentHit = hitInfos[i].collider;
                    // Bullets and shield adapter colliders are passed through as if transparent.
                    if (currentHit.gameObject.CompareTag("Bullet") || currentHit.GetComponent<LorvevexFxvShieldAdapter>() != null)
                    {
                        continue;
                    }
                    // A hit counts as the target when its nearest Damage in the parent chain sits
                    // on the target transform itself.
                    Damage hit = currentHit.transform.GetYoungestComponentInParents<Damage>();
                    if (hit != null && hit.transform == target)
                    {
                        return null;
                    }
                    // Other colliders inside the target's hierarchy are skipped rather than
                    // treated as obstacles.
                    if (target.GetComponentsInChildren<Collider>().Contains(currentHit))
                    {
                        continue;
                    }
                    ai.trace("AIHelper", "Obstacle " + currentHit.transform.FullName() + " found on the way to " + target.FullName());
                    return currentHit.transform;
                }
            }
            return null;
        }

        /// <summary>
        /// Results keep the best-first order that TargetComparer gave the cached list.
        /// </summary>
        public static IEnumerable<KnownObject> FindNewTargets(ShipAI ai, params Func<KnownObject, bool>[] additionalFilters)
        {
            // The cached list is built without the additional filters; they are applied to it on
            // every call.
            return FindNewTargetsCache.Get(ai, () => DoFindNewTargets(ai).ToList(), list => list.Any())
                .Where(t => additionalFilters.All(f => f(t)));
        }

        /// <summary>
        /// Keeps living, hostile, acquired contacts closer than 10000 units, skipping those inside
        /// special conditions when the AI avoids them. Then sorts descending by TargetComparer and
        /// narrows by the special conditions at the AI's own position. The query stays lazy until
        /// the caller materializes it.
        /// </summary>
        private static IEnumerable<KnownObject> DoFindNewTargets(ShipAI ai, params Func<KnownObject, bool>[] additionalFilters)
        {
            IEnumerable<KnownObject> filteredObjects = ai.Sensor.KnownObjects
                .Where(t => !t.RadarTarget.IsDestroyed)
                .Where(t => ai.HostileRaces.Contains(t.Race))
                .Where(t => t.CurrentStatus == DetectionStatus.Acquired)
                .Where(t => ai.transform.DistanceTo(t.EffectivePosition) < 10000)
                .Where(t => !ai.AvoidsSpecialConditions || !SpecialConditions.SpecialConditionsForPoint(t.EffectivePosition).Any());

            foreach (Func<KnownObject, bool> additionalFilter in additionalFilters)
            {
                filteredObjects = filteredObjects.Where(additionalFilter);
            }

            IEnumerable<KnownObject> potentialTargets = filteredObjects.OrderByDescending(t => t, new ShipSystems.Targeting.TargetComparer(ai.gameObject, ai.Guns));

            potentialTargets = ShipSystems.Targeting.filterTargetsToRespectSpecialConditions(SpecialConditions.SpecialConditionsForPoint(ai.transform.position).ToList(), potentialTargets);

            return potentialTargets;
        }

        /// <summary>
        /// Maps each hostile-race attacker on this ship's Damage to its sensor contact, drops
        /// attackers the sensor does not know, and keeps the attackers' order.
        /// </summary>
        public static KnownObject FindAttackerTarget(ShipAI ai, params Func<KnownObject, bool>[] additionalFilters)
        {
            IEnumerable<KnownObject> filteredObjects =
                ai.Damage.Attackers.Where(at => ai.HostileRaces.Contains(at.race))
                    .Select(art => ai.Sensor.KnownObjects.FirstOrDefault(ko => ko.RadarTarget == art))
                    .Where(v => v != null);
            return ApplyAttackerTargetFilters(filteredObjects, additionalFilters);
        }

        /// <summary>
        /// Same lookup for any radar target: attackers of any other race, resolved through its own
        /// Damage and Sensor components, which must both be present.
        /// </summary>
        public static KnownObject FindAttackerTarget(this RadarTarget targetBeingAttacked, params Func<KnownObject, bool>[] additionalFilters)
        {
            IEnumerable<KnownObject> filteredObjects =
                targetBeingAttacked.GetComponent<Damage>().Attackers.Where(at => at.race != targetBeingAttacked.race)
                    .Select(art => targetBeingAttacked.GetComponent<Sensor>().KnownObjects.FirstOrDefault(ko => ko.RadarTarget == art))
                    .Where(v => v != null);
            return ApplyAttackerTargetFilters(filteredObjects, additionalFilters);
        }

        private static KnownObject ApplyAttackerTargetFilters(IEnumerable<KnownObject> filteredObjects, params Func<KnownObject, bool>[] additionalFilters)
        {
            foreach (Func<KnownObject, bool> additionalFilter in additionalFilters)
            {
                filteredObjects = filteredObjects.Where(additionalFilter);
            }
            // First contact that passes every filter and is currently acquired, or null.
            return filteredObjects.FirstOrDefault(ako => ako != null && ako.CurrentStatus == DetectionStatus.Acquired);
        }

        [CanBeNull]
        public static KnownObject FindTarget(this ShipAI ai, Func<KnownObject, bool> behaviorTargetFilter)
        {
            KnownObject targetThatIsBeingAttacked = FindAttackerTarget(ai, behaviorTargetFilter, ai.TargetFilter());
            if (targetThatIsBeingAttacked != null)
            {
                return targetThatIsBeingAttacked;
            }

            // Both filters must accept the ordered target as well.
            if (ai.CurrentOrder is Orders.AttackOrder && ((Orders.AttackOrder) ai.CurrentOrder).Target != null)
            {
                KnownObject targetIOrderedToAttack = ai.Sensor.KnownObjects.FirstOrDefault(ko => ko.RadarTarget == ((Orders.AttackOrder) ai.CurrentOrder).Target);
                if (targetIOrderedToAttack != null && behaviorTargetFilter(targetIOrderedToAttack) && ai.TargetFilter()(targetIOrderedToAttack))
                {
                    return targetIOrderedToAttack;
                }
            }

            // A cached list can still hold targets destroyed since it was built, so destruction is
            // checked again here.
            return FindNewTargets(ai, behaviorTargetFilter, ai.TargetFilter()).FirstOrDefault(ko => !ko.RadarTarget.IsDestroyed);
        }

        /// <summary>
        /// Base 200 plus weighted courage and aggressiveness; e.g. courage 0.5 and aggressiveness
        /// 0.2 give 200 + 50 + 60 = 310.
        /// </summary>
        public static int AttackPriority(this ShipAI ai)
        {
            return Mathf.RoundToInt(200 + ai.Courage01 * 100 + ai.Aggressiveness01 * 300);
        }

        public static void WarpToTargetIfPossibleAndNecessary(this ShipAI ai, Vector3 destination)
        {
            if (!ai.Steering.IsWarpCapable)
            {
                return;
            }
            float distance = ai.transform.DistanceTo(destination);
            // Length of the difference between the heading toward the destination and the forward
            // vector; smaller means better aligned.
            float misalignment = (ai.transform.Towards(destination) - ai.transform.forward).magnitude;
            if (ai.Steering.isWarping)
            {
                // An existing warp tolerates misalignment up to 0.5, but a new one needs 0.01 or
                // less. Small drift during warp therefore does not cancel it, while reaching the
                // minimal warp distance does.
                if (misalignment > 0.5f || distance <= ai.Steering.MinimalWarpDistance)
                {
                    ai.Steering.CancelTacticalWarp();
                }
                else
                {
                    ai.Steering.RequestTacticalWarp();
                }
            }
            else
            {
                if (misalignment <= 0.01f && distance > ai.Steering.MinimalWarpDistance)
                {
                    // Full forward thrust is set before warp is requested.
                    ai.Steering.goForward(1);
                    ai.Steering.RequestTacticalWarp();
                }
            }
        }
    }
}
