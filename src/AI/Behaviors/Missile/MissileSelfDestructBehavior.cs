using LORVEVEX.Common;
using UnityEngine;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.AI.Behaviors.Missile
{
    public class MissileSelfDestructBehavior : AIBehavior
    {
        private MissileAI ai;

        /// <summary>
        /// Spawns only on a successful roll; the missile is destroyed when the behavior completes.
        /// </summary>
        public static MissileSelfDestructBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            // Only applicable to missiles.
            if (!(bdai is MissileAI ai))
            {
                return null;
            }

            // Only consider this if the random roll says so
            if (!ai.RollToSelfDestruct)
            {
                return null;
            }

            var result = ai.gameObject.AddComponent<MissileSelfDestructBehavior>();
            result.ai = ai;
            return result;
        }

        public override void OnUpdate()
        {
            // Do nothing: the missile self-destructs when this behavior completes.
        }

        public override bool IsComplete()
        {
            return true; // one frame only
        }

        public override void OnComplete()
        {
            // Runs after IsComplete has returned true, which happens on the first check.
            ai.Missile.SelfDestruct();
        }

        public override int Priority()
        {
            // Highest of the missile behaviors, so self-destruct wins over tracking, swerving and
            // retargeting.
            return 50;
        }

        public override string Name => "Self-destruct";
    }
}
