using System;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityEngine;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.AI.Behaviors.Missile
{
    /// <summary>
    /// One-frame behavior: all of its work (picking a new target) happens in TrySpawn.
    /// </summary>
    public class MissileChangeTargetBehavior : AIBehavior
    {
        private MissileAI ai;

        public static MissileChangeTargetBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            // Only applicable to missiles.
            if (!(bdai is MissileAI ai))
            {
                return null;
            }

            // If there already is a target assigned, only consider new ones if the random roll says so
            if (ai.Missile.Target != null && !ai.RollToChangeTarget)
            {
                return null;
            }

            // Find nearest target within the seek cone
            var newTarget = EntityManagers.Instance.radarTargets.All()
                .Where(t => t != ai.Missile.Target // not our current target, because we just got rid of it!
                         && ai.transform.DistanceTo(t) <= ai.LockOnMaxRange // Within the missile's operating range
                         && t.race != ai.Missile.Owner.race // Not a friend
                      )
                // Transform to pairs of (target, angle between missile direction and the vector towards the target)
                .Select(t => new TargetWithAngle
                {
                    target = t,
                    angle = Math.Abs(Vector3.Angle(ai.transform.Towards(t), ai.transform.forward))
                })
                .Where(t => t.angle <= ai.LockOnFoV) // Target is within lock-on cone
                .OrderBy(t => t.angle) // Nearest target
                .Select(t => t.target) // Return just the targets
                .FirstOrDefault(); // Return the nearest one, or null if does not exist

            // No candidate in the cone leaves the current target unchanged.
            if (newTarget == null)
            {
                return null;
            }

            // The target is switched before the component exists, so tracking behaviors see the
            // new target at once.
            ai.Missile.Target = newTarget;
            var result = ai.gameObject.AddComponent<MissileChangeTargetBehavior>();
            result.ai = ai;
            return result;
        }

        public override void OnUpdate()
        {
            // Do nothing: the target was already changed in TrySpawn, the other behaviors handle the actual updates.
        }

        public override bool IsComplete()
        {
            return true; // one frame only
        }

        public override void OnComplete()
        {
            // Do nothing: the target was already changed in TrySpawn.
        }

        public override int Priority()
        {
            // Ranks above tracking (20) and swerving (30) but below self-destruct (50).
            return 40;
        }

        public override string Name => "Change target";

        private struct TargetWithAngle
        {
            public RadarTarget target;
            public float angle;
        }
    }
}
