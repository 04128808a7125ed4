using LORVEVEX.Common;
using UnityEngine;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.AI.Behaviors.Missile
{
    public class MissileSwerveBehavior : AIBehavior
    {
        private MissileAI ai;
        private Vector3 swerveDirection;

        public static MissileSwerveBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            // Only applicable to missiles.
            if (!(bdai is MissileAI ai))
            {
                return null;
            }

            // Only consider this if the random roll says so
            if (!ai.RollToSwerve)
            {
                return null;
            }

            var result = ai.gameObject.AddComponent<MissileSwerveBehavior>();
            result.ai = ai;
            // The direction is fixed at spawn; later updates steer toward it but never pick a new
            // one.
            result.swerveDirection = MakeUpSwerveDirection(bdai.transform);
            return result;
        }

        /// <summary>
        /// Builds a unit world direction biased to the missile's sides: the local forward part is
        /// scaled to 15% before re-normalizing.
        /// </summary>
        private static Vector3 MakeUpSwerveDirection(Transform transform)
        {
            Vector3 random = Random.onUnitSphere;

            // Dampen most of the local z-axis component
            random.Scale(new Vector3(1f, 1f, 0.15f));

            // Re-normalize again               
            random.Normalize();

            // Transform the local direction to a suitable world direction
            Vector3 result = transform.TransformDirection(random);
            return result;
        }

        public override void OnUpdate()
        {
            ai.Missile.TurnTowards(swerveDirection);
        }

        public override bool IsComplete()
        {
            // Both vectors have unit length, so a distance of 0.1 is an angle of about 5.7
            // degrees.
            return Vector3.Distance(transform.forward, swerveDirection) < 0.1f;
        }

        public override void OnComplete()
        {
            // Do nothing: the missile will just stop swerving.
        }

        public override int Priority()
        {
            // Beats tracking (20), so a swerve interrupts pursuit until it finishes.
            return 30;
        }

        public override string Name => "Swerve";
    }
}
