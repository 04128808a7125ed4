/*
 * Serializable tuning for one missile type: its bullet data plus physics and lock-on parameters,
 * many of them as curves. The three flags sort launch behaviour. A missile is fire-and-forget when
 * no lock strength is needed to launch, dumb-fire when it also can never lock, and homing whenever
 * any lock is possible.
 */
using UnityEngine;

namespace LORVEVEX.DamageRelated
{
    [System.Serializable]
    public struct MissileData
    {
        public BulletData bullet;
        public float loadingTime;
        [Header("Physics")]
        public float acceleration;
        public float accelerationTime;
        public float slidingFactor;
        public AnimationCurve turnRateAtVelocity;
        public AnimationCurve velocityBleedAtTurnAngle;
        [Header("Tracking")]
        public float maxLockOnStrength;
        public float lockOnStrengthBonusAtLaunch;
        public float lockOnMaxRange;
        public float lockOnFoV;
        public float lockOnStrengthNeededToLaunch;

        public AnimationCurve lockStrengthChangeAtTargetAoA;
        public AnimationCurve chanceToLoseTrackingCurve;
        public AnimationCurve chanceToRegainTrackingCurve;
        public AnimationCurve chanceToSwerveCurve;
        public AnimationCurve chanceToChangeTargetCurve;
        public AnimationCurve chanceToSelfDestructCurve;

        /// <summary>
        /// This is an exact float comparison, so only a value of exactly 0 counts as
        /// fire-and-forget.
        /// </summary>
        public bool IsFireAndForget => lockOnStrengthNeededToLaunch == 0;
        /// <summary>
        /// A homing missile can also be fire-and-forget, but a dumb-fire missile is never homing.
        /// </summary>
        public bool IsDumbFire => IsFireAndForget && maxLockOnStrength == 0;
        public bool IsHoming => maxLockOnStrength > 0f;
    }
}
