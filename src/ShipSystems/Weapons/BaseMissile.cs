/*
 * Describes a missile type as a cargo item: serialized launch data, prefab, labels, icon and cargo
 * volume, together with derived statistics for the component stats display. Range is the lock-on
 * range for homing missiles, and otherwise the distance covered while accelerating plus coasting
 * at final speed for the rest of the bullet's lifetime. MaxRange caches that value. The
 * maneuverability score feeds both the stats list and the letter rating.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Inventory;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ShipSystems.Weapons
{
    [Serializable]
    public class BaseMissile : MonoBehaviour, CargoBayItem, IHasGuiName, Missile, IHasComponentStats
    {
        [SerializeField] private MissileData missileData;
        [SerializeField] private Transform projectilePrefab;
        [SerializeField] private string label;
        [SerializeField] private string description;
        [SerializeField] private Sprite icon;

        [SerializeField]
        private float volume = 1.0f;

        private float cachedMaxRange;

        public MissileData MissileData => missileData;
        public Transform ProjectilePrefab => projectilePrefab;
        public float Volume => volume;
        public string Label => label;
        public string Description => description;
        public Sprite Icon => icon;

        public string GuiName => label;

        public string StatComponentName => Label;

        /// <summary>
        /// A new list is built on every access, and each lambda reads from the object it is passed,
        /// cast through As, rather than from this instance.
        /// </summary>
        public List<ComponentToPrint> ComponentStats =>
            new List<ComponentToPrint>
            {
                ComponentToPrint.FloatValue("Base damage", m => m.As<BaseMissile>().missileData.bullet.explosionDamage),
                ComponentToPrint.FloatValue("Explosion radius",
                        m => m.As<BaseMissile>().MissileData.bullet.explosionRadius),
                ComponentToPrint.FloatValue("Range", m => m.As<BaseMissile>().CalcMaxRange(),
                        formatter: v => $"{v:N0}"),
                ComponentToPrint.FloatValue("Reload time", m => m.As<BaseMissile>().missileData.loadingTime, null, false,
                        formatter: v => $"{v:N1}s"),
                ComponentToPrint.FloatValue("Lock-on time", m => m.As<BaseMissile>().CalcMinLockOnTime(), null, false,
                        formatter: v => $"{v:N1}s"),
                ComponentToPrint.FloatValue("Agility score", m => m.As<BaseMissile>().CalcManeuverabilityScore(),
                        formatter: v => $"{v:N0}")
            };

        /// <summary>
        /// Returns null when this object is not a T.
        /// </summary>
        public T As<T>() where T : class, IHasComponentStats
        {
            return this as T;
        }

        public float MaxRange()
        {
            // Zero marks the cache as empty, so a computed range of exactly zero is recalculated
            // on every call.
            if (cachedMaxRange == 0f)
            {
                cachedMaxRange = CalcMaxRange();
            }

            return cachedMaxRange;
        }

        /// <summary>
        /// With speed 100, accelerationTime 2, acceleration 50 and timeToLive 5, the accelerating
        /// part is 100*2 + 50*4/2 = 300, the final speed is 200, and 3 seconds of coasting add 600,
        /// for 900 in total.
        /// </summary>
        private float CalcMaxRange()
        {
            if (MissileData.IsHoming)
            {
                return MissileData.lockOnMaxRange;
            }

            var missile = MissileData;
            var baseVelocity = missile.bullet.speed;
            var acceleratingTime = missile.accelerationTime;
            var acceleration = missile.acceleration;

            var maxDisplacementAcceleratingTime =
                baseVelocity * acceleratingTime + acceleration * Mathf.Pow(acceleratingTime, 2) / 2;
            var nonaccelTime = missile.bullet.timeToLive - missileData.accelerationTime;

            // When the lifetime does not exceed the acceleration time, the full accelerating
            // displacement is returned without any coasting.
            if (nonaccelTime <= 0 || nonaccelTime.isNearZero())
            {
                return maxDisplacementAcceleratingTime;
            }

            var finalVelocity = CalcFinalVelocity();
            return maxDisplacementAcceleratingTime + (finalVelocity * nonaccelTime);
        }

        private float CalcFinalVelocity()
        {
            var baseVelocityMagnitude = MissileData.bullet.speed;
            var acceleratingTime = MissileData.accelerationTime;
            var acceleration = MissileData.acceleration;

            return baseVelocityMagnitude + acceleration * acceleratingTime;
        }

        private float CalcMinLockOnTime()
        {
            if (MissileData.lockOnStrengthNeededToLaunch <= 0)
            {
                return 0;
            }

            // The time needed to reach launch strength when lock strength grows at its rate for
            // zero angle of attack: a required strength of 3 at a rate of 1.5 gives 2 seconds.
            return MissileData.lockOnStrengthNeededToLaunch / MissileData.lockStrengthChangeAtTargetAoA.Evaluate(0);
        }

        /// <summary>
        /// Maps the score onto letter grades by descending thresholds; a score of 60 is at least 50
        /// but below 1000, so it rates "B".
        /// </summary>
        public static string ManeuverabilityRating(IHasComponentStats missile)
        {
            float maneuverabilityScore = missile.As<BaseMissile>().CalcManeuverabilityScore();
            if (maneuverabilityScore >= 32400f)
            {
                return "A+";
            }

            if (maneuverabilityScore >= 1000f)
            {
                return "A";
            }

            if (maneuverabilityScore >= 50f)
            {
                return "B";
            }

            if (maneuverabilityScore >= 20f)
            {
                return "C";
            }

            if (maneuverabilityScore >= 15f)
            {
                return "D";
            }

            if (maneuverabilityScore >= 10f)
            {
                return "E";
            }

            if (maneuverabilityScore >= 5f)
            {
                return "F";
            }

            return "F-";
        }

        /// <summary>
        /// Can be used as a heuristic for quantity limits in the "shop".
        /// Should not be used for game logic, unless there comes a purpose for it.
        /// </summary>
        private float CalcManeuverabilityScore()
        {
            // Multiplies the turn rate at final speed and at half that speed, each scaled by 100,
            // and reduces the product by the sliding factor. Rates of 0.5 and 0.8 with sliding 0.2
            // give 50 * 80 * 0.8 = 3200.
            var finalVelocity = CalcFinalVelocity();
            return MissileData.turnRateAtVelocity.Evaluate(finalVelocity) * 100 *
                   (MissileData.turnRateAtVelocity.Evaluate(finalVelocity * 0.5f) * 100) *
                   (1 - MissileData.slidingFactor);
        }
    }
}
