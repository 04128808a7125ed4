/*
 * Idles a turret by swinging it about at random. Every 5 to 30 seconds it picks turn and pitch
 * strengths between -1 and 1, applies them for 1 to 5 seconds, and then resets steering input
 * until the next move. It never completes and reports priority -1000.
 */
using UnityEngine;

namespace LORVEVEX.AI.Behaviors.Turret
{
    public class TurretIdleBehavior : AIBehavior
    {
        private Vector2 steeringPower = Vector2.zero;
        private float nextMoveTime;
        private float stopMovingTime;
        private TurretAI ai;

        public static TurretIdleBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var ai = bdai as TurretAI;
            if (ai == null)
            {
                return null;
            }

            var bhv = ai.gameObject.AddComponent<TurretIdleBehavior>();
            bhv.ai = ai;
            return bhv;
        }

        public override void OnUpdate()
        {
            // Both timestamps start at zero, so the first update resets input and at once
            // schedules the first move.
            if (Time.time >= stopMovingTime)
            {
                ai.Steering.resetAllInput();
            }
            else
            {
                ai.Steering.turnRight(steeringPower.y);
                ai.Steering.pitchDown(steeringPower.x);
            }

            if (Time.time >= nextMoveTime)
            {
                stopMovingTime = Time.time + Random.Range(1f, 5f);

                // x drives pitchDown and y drives turnRight. A move window of at most 5 seconds
                // always ends before the next move, which comes at least 5 seconds later.
                steeringPower = new Vector2(Random.Range(-1.0f, 1), Random.Range(-1.0f, 1.0f));
                nextMoveTime = Time.time + Random.Range(5f, 30f);
            }
        }

        public override bool IsComplete()
        {
            return false;
        }

        public override void OnComplete()
        {
        }

        public override int Priority()
        {
            return -1000;
        }

        public override string Name {
            get {
                return "Turret Idle";
            }
        }
    }
}
