/*
 * Makes a low-courage ship run from the nearest hostile radar target, reusing EvadeBehavior's
 * steering. It spawns only when Courage01 is 0.3 or less and some hostile exists at any distance.
 * Each update retargets to the current nearest hostile before the inherited Evade runs. Courses
 * point straight away from that hostile unless bullets are aimed at the ship, in which case the
 * base random hemisphere is used. The behavior ends only when no hostile radar target remains.
 */
using UnityEngine;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using LORVEVEX.DamageRelated;
using LORVEVEX.UnityExtensions;
using System.Linq;
using Castle.Core;
using UnityEngine.EventSystems;

namespace LORVEVEX.AI.Behaviors
{
    public class WithdrawBehavior : EvadeBehavior
    {
        public static WithdrawBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var ai = bdai as ShipAI;
            if (ai == null)
            {
                return null;
            }

            if (ai.Courage01 > 0.3f)
            {
                return null; // not cowardly enough
            }

            var t = NearestEnemy(ai);
            if (t == null)
            {
                return null;
            }

            ai.trace(typeof(WithdrawBehavior), "Spawning because afraid of " + t.name);
            var bhv = ai.gameObject.AddComponent<WithdrawBehavior>();
            bhv.ai = ai;
            bhv.target = t;

            return bhv;
        }

        private static Transform NearestEnemy(ShipAI ai)
        {
            // Every radar target of a hostile race is considered regardless of distance, ordered by
            // distance to this ship.
            return EntityManagers.Instance.radarTargets.All().Where(t => ai.HostileRaces.Contains(t.race))
                        .Select(t => t.transform).Where(t => t != ai.transform).OrderBy(t => t.DistanceTo(ai))
                        .FirstOrDefault();
        }

        public override void OnUpdate()
        {
            // Changes what future courses flee from, but Evade builds a new course only when its
            // countdown expires or no course exists yet, so the current heading is kept until
            // then.
            target = NearestEnemy(ai);
            
            base.OnUpdate();
        }

        /// <summary>
        /// Under fire, the random hemisphere course is harder to follow than a straight run.
        /// Otherwise the course is the exact opposite of the direction to the target.
        /// </summary>
        protected override Vector3 MakeEvasiveCourse()
        {
            var bullets = EntityManagers.Instance.bullets.BulletsForTarget(ai.GetComponent<RadarTarget>());
            if (bullets != null && bullets.Any())
            {
                return base.MakeEvasiveCourse();
            }

            // just fly away from whoever is nearest to us
            return -ai.transform.Towards(target.transform);
        }

        /// <summary>
        /// Replaces every base completion rule, including distance, shields and the minimum time,
        /// so withdrawal lasts while any hostile exists anywhere.
        /// </summary>
        public override bool IsComplete()
        {
            if (NearestEnemy(ai) == null)
            {
                ai.trace(this, "Complete, no more threats nearby");
                return true;
            }

            return false;
        }

        public override int Priority()
        {
            // Floors 400 − 400 × Courage01. Courage 0.25 gives 300 and courage 0 gives 400, so a
            // withdrawing ship usually outranks KeepDistanceBehavior's fixed 280.
            return Mathf.FloorToInt(400 - ai.Courage01 * 400);
        }

        public override string Name {
            get {
                return "Withdraw";
            }
        }
    }
}
