using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI.Orders;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using UnityEngine;
using LORVEVEX.UnityExtensions;
using Object = System.Object;

namespace LORVEVEX.AI.Behaviors.Starship
{
    /// <summary>
    /// This behavior is similar to <see cref="StarshipAttackBehavior"/>, except it keeps the vulnerable sides of
    /// the ship away from the enemy. While within turret range, the ship turns so that the side with the most
    /// hit points left is the one most exposed to the enemy.
    /// </summary>
    public class StarshipDefensiveAttackBehavior : AIBehavior
    {
        /// <summary>
        /// Type tag passed to ai.trace from the static TrySpawn, where no instance exists yet.
        /// </summary>
        private static readonly Type ME = typeof(StarshipDefensiveAttackBehavior);

        private KnownObject target;
        /// <summary>
        /// Distance to the target divided by the average gun range, recomputed every update; 1.0
        /// means exactly at average range.
        /// </summary>
        private float relativeAverageTurretRange;

        /// <summary>
        /// Reused scratch map so each combat update does not allocate a new dictionary.
        /// </summary>
        private Dictionary<ShieldOrArmorIndex, float> sideHp;
        private StarshipAI ai;

        private StarshipDefensiveAttackBehavior(KnownObject target)
        {
            this.target = target;
        }

        /// <summary>
        /// Returns null when this behavior does not apply; otherwise adds itself as a component on
        /// the AI's GameObject.
        /// </summary>
        public static StarshipDefensiveAttackBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            // Only applicable to StarshipAIs.
            if (!(bdai is StarshipAI ai))
            {
                return null;
            }

            ai.trace(ME, "TrySpawn");


            // In an escort order, don't consider attacking things if we're too far away from the escort target.
            // Reason: it creates annoying yo-yo behavior, where the escort chases off for 10 seconds to
            // engage the enemy, then orders itself to come back, etc etc.
            EscortOrder escortOrder = ai.CurrentOrder as EscortOrder;
            // 10000 is in world units, measured from this ship to the escort target.
            if (escortOrder != null && ai.transform.DistanceTo(escortOrder.EscortTarget) > 10000f)
            {
                ai.trace(ME, "No because we have order " + escortOrder.DebugName + " and are too far from target");
                return null;
            }

            // Any target is accepted here; the per-update distance bands decide whether to close
            // in, fight or retreat.
            var target = AIHelper.FindTarget(ai, x => true); // any target at all is fine
            if (target == null)
            {
                ai.trace(ME, "No because no target");
                return null;
            }
            ai.trace(ME, "Yes for " + target.DebugName);

            // Fields are set after AddComponent because a component cannot be built through the
            // private constructor.
            var result = ai.gameObject.AddComponent<StarshipDefensiveAttackBehavior>();
            result.ai = ai;
            result.target = target;
            result.sideHp = new Dictionary<ShieldOrArmorIndex, float>();
            return result;
        }

        public override void OnUpdate()
        {
            // Track current target (so that the autopilot knows how close we must get)
            if (ai.Targeting.Target != target)
            {
                ai.Targeting.Target = target;
            }

            // Example: average gun range 1000 and target at 1500 gives 1.5, so the ship closes in;
            // at 800 it gives 0.8 (combat); at 200 it gives 0.2 (back off).
            relativeAverageTurretRange = RelativeAverageTurretRange();

            // relativeAverageTurretRange > 1.2 => Closing in to attack a target far away
            if (relativeAverageTurretRange > 1.2f)
            {
                ai.trace(this, target.DebugName + " outside turret range, closing in");

                // Set autopilot to approach the target, with a bit of side-to-side attack profile
                ai.Steering.resetAllInput();
                SetAutopilotCourse(ai.transform.Towards(target.EffectivePosition));
                ai.Steering.goForward();
            }
            // 1.2 > relativeAverageTurretRange > 0.3 => Combat, keeping the vulnerable sides away from the enemy
            else if (relativeAverageTurretRange > 0.3f)
            {
                // Steering manually from here on, so drop the autopilot course.
                ai.Steering.autopilotCourse = null;

                ShieldOrArmorIndex currentSide = CurrentlyExposedSide();
                ShieldOrArmorIndex leftSide = LeftSide(currentSide);
                ShieldOrArmorIndex rightSide = RightSide(currentSide);

                // Only the exposed side and its two neighbours are candidates; the side opposite
                // the enemy is never chosen here.
                var index = SideWithMostHpLeft(currentSide, leftSide, rightSide);
                // Turning right swings the target round to the side left of the exposed one.
                if (index == leftSide)
                {
                    ai.Steering.turnRight();
                }
                else if (index == rightSide)
                {
                    ai.Steering.turnLeft();
                }
                else
                {
                    // The current side already has the most hp left, so hold the heading with zero
                    // turn input.
                    ai.Steering.turnLeft(0f);
                }

                ai.Steering.goForward();

                ai.trace(this, "Exposing " + currentSide + ", want to expose " + index + ", left is " + leftSide + ", right is " + rightSide);
            }
            // 0.3 > relativeAverageTurretRange => Backing off because the enemy is too close
            else
            {
                ai.Steering.resetAllInput();
                // The negated direction points away from the target; the attack profile is still
                // added in SetAutopilotCourse.
                SetAutopilotCourse(-ai.transform.Towards(target.EffectivePosition));
                ai.Steering.goForward();

                ai.trace(this, target.DebugName + " is too close, moving away");
            }
        }

        /// <summary>
        /// Samples remaining hp in the direction of the target and in that direction rotated by -90
        /// and +90 degrees, and returns the side whose sample is highest.
        /// </summary>
        private ShieldOrArmorIndex SideWithMostHpLeft(ShieldOrArmorIndex front, ShieldOrArmorIndex left, ShieldOrArmorIndex right)
        {
            // Add throws on duplicate keys, so the map must be emptied before each fill; the three
            // sides are always distinct in the four-sided model.
            sideHp.Clear();
            var localTowards = ai.transform.LocalTowards(target.EffectivePosition);
            sideHp.Add(front, ai.Damage.HpLeftInDirection(localTowards));
            sideHp.Add(left, ai.Damage.HpLeftInDirection(Quaternion.Euler(0, -90, 0) * localTowards));
            sideHp.Add(right, ai.Damage.HpLeftInDirection(Quaternion.Euler(0, +90, 0) * localTowards));
            return sideHp
                .OrderByDescending(e => e.Value)
                .Select(e => e.Key)
                .First();
        }

        /// <summary>
        /// Rotates one step through the four-sided model; TOP and BOTTOM throw.
        /// </summary>
        private ShieldOrArmorIndex LeftSide(ShieldOrArmorIndex currentSide)
        {
            switch (currentSide)
            {
                case ShieldOrArmorIndex.FRONT: return ShieldOrArmorIndex.LEFT;
                case ShieldOrArmorIndex.LEFT: return ShieldOrArmorIndex.BACK;
                case ShieldOrArmorIndex.BACK: return ShieldOrArmorIndex.RIGHT;
                case ShieldOrArmorIndex.RIGHT: return ShieldOrArmorIndex.FRONT;
                default: throw new InvalidOperationException("Only four-sided model supported");
            }
        }

        /// <summary>
        /// Inverse of LeftSide: RightSide(LeftSide(x)) == x for the four horizontal sides.
        /// </summary>
        private ShieldOrArmorIndex RightSide(ShieldOrArmorIndex currentSide)
        {
            switch (currentSide)
            {
                case ShieldOrArmorIndex.FRONT: return ShieldOrArmorIndex.RIGHT;
                case ShieldOrArmorIndex.LEFT: return ShieldOrArmorIndex.FRONT;
                case ShieldOrArmorIndex.BACK: return ShieldOrArmorIndex.LEFT;
                case ShieldOrArmorIndex.RIGHT: return ShieldOrArmorIndex.BACK;
                default: throw new InvalidOperationException("Only four-sided model supported");
            }
        }

        // Get the side of the ship that currently faces the target.
        private ShieldOrArmorIndex CurrentlyExposedSide()
        {
            // Uses the four-sided model so the result always stays within what LeftSide and
            // RightSide accept.
            return Damage.ContactPointDirectionToIndex(
                    ai.transform.LocalTowards(target.EffectivePosition),
                    ShieldOrArmorDamageModel.FOUR_SIDES);
        }
        /// <summary>
        /// Averages gun ranges over every Steering child, drops any gun longer than twice the first
        /// average, then averages again. Example: 400, 500, 600, 3000 averages 1125; 3000 exceeds
        /// 2250 and is removed; the new average is 500.
        /// </summary>
        private float RelativeAverageTurretRange()
        {
            var ranges = ai.transform.GetComponentsInChildren<Steering>()
                .SelectMany(s => s.transform.GetComponentsInChildren<Guns>())
                .Select(g => g.Range)
                .ToList();
            float sum = ranges.Sum();
            float avg = sum / ranges.Count;

            // Remove outliers: guns whose range is far above the average and would
            // skew the results
            ranges.RemoveAll(r => r > avg * 2);

            // Take the average again after removing the outliers
            avg = ranges.Sum() / ranges.Count;

            // Compute the ratio or relative distance from the target
            float distanceToTarget = ai.transform.DistanceTo(target.EffectivePosition);
            float relativeAverageTurretRange = distanceToTarget / avg;

            return relativeAverageTurretRange;
        }

        private void SetAutopilotCourse(Vector3 direction)
        {
            // The local attack profile is turned into world space and added to the heading, so the
            // approach weaves instead of flying straight in; the result is normalized back to unit
            // length.
            ai.Steering.autopilotCourse = (direction + ai.transform.TransformDirection(ai.AttackProfile)).normalized;
        }

        public override bool IsComplete()
        {
            // The behavior stays active until the target is destroyed, whatever the distance band.
            return target.RadarTarget.IsDestroyed;
        }

        public override void OnComplete()
        {
            ai.Steering.resetAllInput();
        }

        public override int Priority()
        {
            return AIHelper.AttackPriority(ai);
        }

        public override string Name => "Attacking cautiously " + target.RadarTarget.name;
    }
}
