/*
 * Hands steering to the navigation camera while it reports an obstacle. The behavior spawns only
 * when HasObstacle is true. Each update goes forward and feeds SteeringInput x and y into turn and
 * pitch. It completes once the obstacle clears, and resets all input.
 */
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public class AvoidObstacleBehavior : AIBehavior
    {
        private ShipAI ai;

        public static AvoidObstacleBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            if (!(bdai is ShipAI ai))
            {
                return null;
            }

            ai.trace(typeof(AvoidObstacleBehavior), $"TrySpawn {ai.NavCamera.HasObstacle}");
            if (!ai.NavCamera.HasObstacle)
            {
                return null;
            }

            var newBehavior = ai.gameObject.AddComponent<AvoidObstacleBehavior>();
            newBehavior.ai = ai;

            return newBehavior;
        }

        public override void OnUpdate()
        {
            ai.Steering.goForward();
            ai.Steering.turnRight(ai.NavCamera.SteeringInput.x, false);
            ai.Steering.pitchUp(ai.NavCamera.SteeringInput.y, false);
        }

        public override bool IsComplete()
        {
            return !ai.NavCamera.HasObstacle;
        }

        public override void OnComplete()
        {
            ai.trace(this, "complete");
            ai.Steering.resetAllInput();
        }

        public override int Priority()
        {
            // Fixed at 1000, above MoveBehavior's 310 and IdleBehavior's -1000.
            return 1000;
        }

        public override string Name => "Avoiding obstacles";
    }
}
