/*
 * Makes a turret AI aim at and shoot one known object, taken from the parent's target, an
 * attacker, an attack order, or a target of opportunity. TrySpawn tries these sources in that
 * order, and DoSpawn adds the behavior with the chosen target. Each OnUpdate runs Attack, which
 * turns toward the target and may swap the aim point to a subsystem or weak point. It then steers
 * toward the predicted position and fires or ceases fire. Attack records the range status and the
 * start of any line-of-fire blockage, and IsComplete reads both.
 */
using System;
using System.Linq;
using UnityEngine;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;

namespace LORVEVEX.AI.Behaviors.Turret
{
    public class TurretAttackBehavior : AIBehavior
    {
        /// <summary>
        /// Seconds a blocked line of fire may last before IsComplete gives up on the target.
        /// </summary>
        private const float OBSTACLE_PERSIST_TIME = 5f;

        private KnownObject targetShip;
        /// <summary>
        /// -1 marks an unobstructed line of fire; a positive value is the time the current
        /// blockage began.
        /// </summary>
        private float lineOfFireBlockedTime = -1.0f;
        private bool isReadyToFire;
        /// <summary>
        /// Starts as NOT_IN_RANGE_YET, the enum default. Attack updates it only once the target is
        /// in front, so the previous value stays while the turret is still turning.
        /// </summary>
        private TargetAcquisitionPhase targetPhase;
        private TurretAI ai;

        private static readonly System.Type ME = typeof (TurretAttackBehavior);

        /// <summary>
        /// The parent's target is taken first, when tracking is enabled, without applying
        /// TargetingFilters. Next come an attacker that passes the filters, then an ordered target
        /// in gun range that the sensor knows, and then the first target from FindNewTargets that
        /// is not destroyed.
        /// </summary>
        public static TurretAttackBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var ai = bdai as TurretAI;
            if (ai == null)
            {
                return null;
            }
            
            ai.trace(ME, "TrySpawn");
            
            if (ai.ShouldTrackPlayersTarget && ai.ParentTargeting.Target != null)
            {
                return DoSpawn(ai, ai.ParentTargeting.Target);
            }

            var attacker = AIHelper.FindAttackerTarget(ai, TargetingFilters(ai));
            if (attacker != null)
            {
                ai.trace(ME, "Yes for attacker " + attacker.DebugName);
                return DoSpawn(ai, attacker);
            }

            var order = GetAttackOrderFromAI(ai);
            // The ordered target must also appear among the sensor contacts, because the behavior
            // stores a KnownObject rather than the bare radar target.
            if (order != null && order.Target != null
                && ai.Guns.IsTargetInRange(order.Target.transform))
            {
                var i = ai.Sensor.KnownObjects.FirstOrDefault(ko => ko.RadarTarget == order.Target);
                if (i != null)
                {
                    ai.trace(ME, "Yes, we are ordered to attack " + i.DebugName);
                                    
                    return DoSpawn(ai, i);
                }
                else
                {
                    ai.trace(ME, "We are ordered to " + order.DebugName + ", but can't see it");
                }
            }

            var target = AIHelper.FindNewTargets(ai, TargetingFilters(ai))
                .FirstOrDefault(ko => !ko.RadarTarget.IsDestroyed);
            if (target != null)
            {
                ai.trace(ME, "Yes for target of opportunity " + target.DebugName);
                return DoSpawn(ai, target);
            }
            
            ai.trace(ME, "No");
            return null;
        }

        private static TurretAttackBehavior DoSpawn(TurretAI ai, KnownObject target)
        {
            var bhv = ai.gameObject.AddComponent<TurretAttackBehavior>();
            bhv.targetShip = target;
            bhv.ai = ai;
            
            return bhv;
        }

        /// <summary>
        /// Prefers the AI's own attack order. A turret otherwise borrows NextAttackOrder from the
        /// eldest ShipAI among its parents, and gets null when that AI is the turret itself or
        /// there is none.
        /// </summary>
        private static AttackOrder GetAttackOrderFromAI(ShipAI ai)
        {
            var ret = ai.CurrentOrder as AttackOrder;
            if (ret != null)
            {
                return ret;
            }

            var turret = ai as TurretAI;
            if (turret == null)
            {
                return null;
            }

            var otherAI = turret.transform.GetEldestComponentInParents<ShipAI>();
            
            if (otherAI == turret || otherAI == null)
            {
                return null;
            }

            return otherAI.NextAttackOrder;
        }

        /// <summary>
        /// A candidate passes only if all four hold: it is within gun range, steering can turn
        /// toward it, it is a starship when starships are preferred, and no obstacle lies in
        /// between.
        /// </summary>
        private static System.Func<KnownObject, bool>[] TargetingFilters(ShipAI ai)
        {
            return new[]
            {
                (System.Func<KnownObject, bool>)(t
                    => ai.transform.DistanceTo(t.EffectivePosition) <= ai.Guns.Range),
                (System.Func<KnownObject, bool>)(t
                    => ai.Steering.canTurnTowards(t.EffectivePosition)),
                // if starship is preferred, only select starships for attacking
                (System.Func<KnownObject, bool>)(t
                    => !ai.Guns.PreferStarships || t.RadarTarget.GetComponent<Steering>().isStarship),
                (System.Func<KnownObject, bool>)(t
                    => AIHelper.FindObstacleBetweenUsAndTarget(ai, t.RadarTarget.transform) == null)
            };
        }

        public TurretAttackBehavior(KnownObject targetShip)
        {
            this.targetShip = targetShip;
        }

        public override void OnUpdate()
        {
            Attack();
        }

        /// <summary>
        /// In parent-tracking mode only destruction ends the behavior. Range, blockage and turn
        /// limits are skipped, since Attack keeps switching to the parent's target.
        /// </summary>
        public override bool IsComplete()
        {
            if (!ai.ShouldTrackPlayersTarget && targetPhase == TargetAcquisitionPhase.GOT_OUT_OF_RANGE)
            {
                ai.trace(this, "complete, " + targetShip.DebugName + " no longer in range");

                return true;
            }

            if (targetShip.RadarTarget.IsDestroyed)
            {
                ai.trace(this, "complete, " + targetShip.DebugName + " destroyed");

                return true;
            }
            
            // With OBSTACLE_PERSIST_TIME at 5, a blockage that began at time 12.0 ends the
            // behavior once Time.time passes 17.0.
            if (!ai.ShouldTrackPlayersTarget && lineOfFireBlockedTime > 0
                && Time.time - lineOfFireBlockedTime > OBSTACLE_PERSIST_TIME)
            {
                ai.trace(this, "complete, line of fire to " + targetShip.DebugName
                        + " blocked for " + String.Format("longer than {0}", OBSTACLE_PERSIST_TIME));

                return true;
            }
            
            if (!ai.ShouldTrackPlayersTarget && !ai.Steering.canTurnTowards(targetShip.EffectivePosition))
            {
                ai.trace(this, "complete, can't turn towards " + targetShip.DebugName);

                return true;
            }

            return false;
        }

        public override void OnComplete()
        {
            ai.Guns.CeaseFire(true);
            ai.Steering.resetAllInput();
        }

        public override int Priority()
        {
            return 100;
        }

        public override string Name {
            get {
                return "Attacking " + targetShip.RadarTarget.name;
            }
        }

        private void Attack()
        {
            // Tracking mode replaces the target on every update and clears isReadyToFire.
            if (ai.ShouldTrackPlayersTarget && ai.ParentTargeting.Target != null)
            {
                ai.trace(this, "tracking parent's target " + ai.ParentTargeting.Target.DebugName);
                targetShip = ai.ParentTargeting.Target;
                isReadyToFire = false;
            }
            
            if (targetShip == null)
            {
                return;
            }
            
            ai.Targeting.Target = targetShip;
            
            var targetTransform = targetShip.RadarTarget.transform;

            var localTargetDirection = ai.transform.LocalTowards(targetShip.EffectivePosition);

            ai.trace(this, String.Format("direction to target {0}", localTargetDirection));
            
            // A target behind the turret (negative local z) only turns it. Aim-point selection,
            // range evaluation and firing wait until the target is in front.
            if (localTargetDirection.z < 0)
            {
                ai.trace(this, "turn towards target");
                ai.Steering.autopilotCourse = ai.transform.Towards(targetShip.EffectivePosition);
                return;
            }

            ai.trace(this, "zeroing in");
            
            // The aim point can move from the hull to the parent's selected subsystem, using its
            // connected turret object with the hull as fallback. Failing that, it moves to a weak
            // point found by AIHelper.
            if (!ai.IgnoreWeakPoints)
            {
                if (ai.ParentTargeting != null && ai.ParentTargeting.TargetSubsystem != null)
                {
                    // prefer subsystem target of parent
                    targetTransform = ai.ParentTargeting.TargetSubsystem
                        .ToInstantOptional().Select(s => s.TurretComponent).Select(s => s.connectedObject())
                        .OrElse(targetTransform);
                }
                else
                {
                    // attack possible weak points instead of whole target
                    var weakPoint = AIHelper.FindPotentialWeakPoint(ai, targetShip);
                    if (weakPoint != targetTransform)
                    {
                        ai.trace(this, "Found weak point " + weakPoint.name);
                        targetTransform = weakPoint;
                    }
                }
            }

            var calc = ai.Guns.CalculateAimingPoint(targetTransform);

            // Derived only from this aiming calculation, so a target that comes back into range
            // sets the phase back to IN_RANGE.
            targetPhase = calc.isInRange ? TargetAcquisitionPhase.IN_RANGE : TargetAcquisitionPhase.GOT_OUT_OF_RANGE;

            ai.Steering.autopilotCourse = ai.Guns.transform.Towards(calc.targetPredictedPosition);
            
            // fire when computer allows it
            if (calc.isInRange
                && ai.Steering.AutopilotHeadingError <= 0.01 // not exact
                && AIHelper.FindObstacleBetweenUsAndTarget(ai, targetShip.RadarTarget.transform, true) == null)
                // path of bullets is clear to the transform we're maneuvering towards
            {
                // Inside the firing window, a blocked line stops automatic fire and starts the
                // blockage clock only on its first blocked update. A clear line resets the clock
                // to -1.
                if (ai.Guns.thereIsSomethingBlockingLineOfFire())
                {
                    if (lineOfFireBlockedTime < 0)
                    {
                        lineOfFireBlockedTime = Time.time;
                    }

                    if (!ai.IsManualTrigger)
                    {
                        ai.Guns.CeaseFire(true);
                    }
                }
                else
                {
                    lineOfFireBlockedTime = -1;

                    // In tracking mode the turret holds fire on a target whose race is not in
                    // HostileRaces, even though it keeps aiming at it.
                    if (ai.ShouldTrackPlayersTarget && !ai.HostileRaces.Contains(targetShip.RadarTarget.race))
                    {
                        ai.Guns.CeaseFire(true);
                    }
                    else if (!ai.IsManualTrigger)
                    {
                        ai.Guns.Fire(true);
                    }
                    else if (ai.Guns.gunsReadyToFire().Any())
                    {
                        // With a manual trigger the turret never calls Fire itself. It only sets
                        // isReadyToFire when at least one gun reports ready.
                        isReadyToFire = true;
                    }
                }
            }
            else
            {
                // Outside the firing window, automatic turrets cease fire, while manual-trigger
                // turrets leave their guns untouched.
                if (!ai.IsManualTrigger)
                {
                    ai.Guns.CeaseFire(true);
                }
            }
        }

        private enum TargetAcquisitionPhase
        {
            NOT_IN_RANGE_YET, IN_RANGE, GOT_OUT_OF_RANGE
        }
    }
}
