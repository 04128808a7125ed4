using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityEngine;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.AI.Behaviors.Missile
{
    public class MissileTrackBehavior : AIBehavior
    {
        private MissileAI ai;

        private Alert alert;

        /// <summary>
        /// Needs a target and a successful roll; on spawn it registers a MISSILE alert on the
        /// target that lasts the bullet's time to live.
        /// </summary>
        public static MissileTrackBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            // Only applicable to missiles.
            if (!(bdai is MissileAI ai))
            {
                return null;
            }

            // Only consider this if there is a target
            if (ai.Missile.Target == null)
            {
                return null;
            }

            // Only consider this if the random roll says so
            if (!ai.RollToRegainTracking)
            {
                return null;
            }

            var result = ai.gameObject.AddComponent<MissileTrackBehavior>();
            result.ai = ai;

            // Register a missile alert on the target
            result.alert = new Alert
            {
                owner = ai.transform,
                recipient = ai.Missile.Target.transform,
                id = AlertID.MISSILE,
                endTime = Time.time + ai.Missile.MissileData.bullet.timeToLive
            };
            EntityManagers.Instance.Alerts.Register(result.alert);

            return result;
        }

        public override void OnUpdate()
        {
            ai.Missile.TimeToTarget = CalculateTimeToTarget();

            // Move towards the target
            Vector3 targetVelocity = ai.Missile.Target.GetComponent<Rigidbody>().velocity;
            // Leads the target: aims where it will be after TimeToTarget at its current velocity.
            var targetPos = ai.Missile.Target.transform.position + targetVelocity * ai.Missile.TimeToTarget;
            Debug.DrawLine(transform.position, targetPos, Color.cyan);
            ai.Missile.TurnTowards(transform.Towards(targetPos));

            // Move the alert along, so the target knows to evade.
            alert.timeToReact = ai.Missile.TimeToTarget;
        }

        /// <summary>
        /// Solves d = v*t + a*t*t/2 for t. Example: v=100, a=50, d=1000 gives inner 110000, sqrt
        /// about 331.7, t = (331.7-100)/50, about 4.63 seconds.
        /// </summary>
        private float CalculateTimeToTarget()
        {
            float distance = transform.DistanceTo(ai.Missile.Target);
            float acceleration = ai.Missile.MissileData.acceleration;
            float currentVelocity = ai.Missile.Velocity.magnitude;
            // The place in the quadratic formula where we solve -b +- sqrt(b^2 - 4ac) / 2a()
            float inner = 2 * acceleration * distance + Mathf.Pow(currentVelocity, 2);
            float time = (Mathf.Sqrt(inner) - currentVelocity) / acceleration;
            return time;
        }

        public override bool IsComplete()
        {
            // Tracking ends when the target is destroyed or on a successful tracking-loss roll.
            return ai.Missile.Target.IsDestroyed || ai.RollToLoseTracking;
        }

        public override void OnComplete()
        {
            // On shutdown the managers may already be gone, so the alert is only unregistered
            // while the instance exists.
            if (EntityManagers.Instance) // not shutting down
            {
                // Remove the missile alert from the target
                EntityManagers.Instance.Alerts.Unregister(alert);
            }
        }

        public override int Priority()
        {
            // Lowest missile priority, so any other missile behavior that spawns takes over.
            return 20;
        }

        public override string Name => "Track " + ai.Missile.Target.name;
    }
}
