/*
 * An explosive bullet whose speed grows under forward thrust for accelerationTime after it starts.
 * TurnTowards steers its heading, limited by a turn rate that depends on speed. Setting
 * MissileData also replaces BulletData, so the bullet and missile settings always come from the
 * same definition.
 */
using LORVEVEX.UnityExtensions;
using UnityEngine;
using UnityExtensions;
using Random = System.Random;

namespace LORVEVEX.DamageRelated
{
    public class MissileProjectile: ExplosiveBullet
    {
        [SerializeField] private float velocityForInspector;
        [SerializeField] private float currentTurnRateForInspector;
        [SerializeField] private float requiredSteeringAuthorityForInspector;
        
        
        private MissileData missileData;

        public MissileData MissileData
        {
            get => missileData;
            set
            {
                missileData = value;
                BulletData = value.bullet;
            }
        }

        public float CurrentMaxTurnRate => missileData.turnRateAtVelocity.Evaluate(velocity.magnitude);
        public Vector3 Velocity => velocity;
        public float TimeToTarget { get; set; }

        
        private Vector3 currentAcceleration()
        {
            if (Time.time - StartTime > missileData.accelerationTime)
            {
                return Vector3.zero;
            }
            return transform.forward * missileData.acceleration;
        }

        protected override void HandleMovement()
        {
            // Thrust is added before the base movement step, using the fixed time step.
            velocity += currentAcceleration() * Time.fixedDeltaTime;
            base.HandleMovement();
        }

        /// <summary>
        /// These fields only mirror live values for the inspector.
        /// </summary>
        void Update()
        {
            velocityForInspector = velocity.magnitude;
            currentTurnRateForInspector = CurrentMaxTurnRate;
        }

        public void TurnTowards(Vector3 direction)
        {
            float maxTurnRate = CurrentMaxTurnRate;
            
            // Vector3.Angle returns the remaining angle in degrees, from 0 to 180.
            var directionalTurnRate = Vector3.Angle(transform.forward, direction);
            if (directionalTurnRate.isNearZero())
            {
                transform.forward = direction;
                requiredSteeringAuthorityForInspector = 0f;
                return;
            }
            
            var actualTurnRate = directionalTurnRate > maxTurnRate ? maxTurnRate : directionalTurnRate;
            // For example, a 30-degree gap with a maximum turn rate of 10 gives a factor of 1/3.
            // The nose then moves a third of the way toward the target direction.
            var effectiveFactor = actualTurnRate / directionalTurnRate;
            transform.forward = Vector3.Lerp(transform.forward, direction, effectiveFactor).normalized;
            
            // With a slidingFactor of 0 all speed follows the new nose, and with 1 the velocity
            // keeps its old direction.
            velocity = Vector3.Lerp(transform.forward * velocity.magnitude, velocity, missileData.slidingFactor);
            // The bleed is clamped to between 0 and 1, so a turn can slow the missile down or stop
            // it but never reverse it.
            velocity = velocity * (1f - Mathf.Clamp01(missileData.velocityBleedAtTurnAngle.Evaluate(actualTurnRate)));
            
            requiredSteeringAuthorityForInspector = directionalTurnRate;
        }

        public void SelfDestruct()
        {
            // This goes through Explode, so the consumed guard and the area damage still apply.
            Explode(ExplosionCause.ManualTrigger);
        }
    }
}
