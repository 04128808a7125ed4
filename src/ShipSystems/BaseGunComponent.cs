/*
 * Holds a gun's serialized firing parameters and derives its rates from them: shots per second is
 * the inverse of the cooldown, and both damage per second and average power drain scale from it.
 * Accuracy comes from a shared curve over spread. ComponentStats turns these figures into the rows
 * shown for the component, followed by the base class rows.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    public class BaseGunComponent : EquipmentGridComponentWithConnectedObject,
                                    GunComponent,
                                    IComponentConsumesPower
    {
        [Header("Gun params")]
        [SerializeField]
        private Transform bulletPrefab;

        [SerializeField]
        private float minSpread = 0.01f;

        [SerializeField]
        private float maxSpread = 0.1f;

        [SerializeField]
        private float cooldownTime = 0.5f;

        [SerializeField]
        private float powerDrainedPerShot;

        [SerializeField]
        private Transform rayGunEffectPrefab;

        [SerializeField]
        private BulletData bulletData;

        public Transform BulletPrefab => bulletPrefab;
        public float MinSpread => minSpread;
        public float MaxSpread => maxSpread;
        public float CooldownTime => cooldownTime;
        public float PowerDrainedPerShot => powerDrainedPerShot;
        public BulletData BulletData => bulletData;
        public Transform Barrel => _connectedObject;
        public string GunGuiName => GuiName;

        /// <summary>
        /// A narrow spread gives the best accuracy, so MaxAccuracy evaluates minSpread and
        /// MinAccuracy evaluates maxSpread.
        /// </summary>
        public float MaxAccuracy => GuiConfiguration.instance.AccuracyFromSpread.Evaluate(minSpread);
        public float MinAccuracy => GuiConfiguration.instance.AccuracyFromSpread.Evaluate(maxSpread);
        /// <summary>
        /// This is the mean of the two curve values, not the curve at the mean spread; with a
        /// non-linear curve the two differ.
        /// </summary>
        public float AverageAccuracy => (MinAccuracy + MaxAccuracy) / 2f;

        public Transform RayGunEffectPrefab => rayGunEffectPrefab;

        /// <summary>
        /// Range is bullet lifetime times speed, so 2 s at 500 units per second gives 1000.
        /// Accuracy shows as a one-decimal percentage, so 0.853 reads as about 85.3%.
        /// </summary>
        public override List<ComponentToPrint> ComponentStats =>
            new List<ComponentToPrint>
            {
                ComponentToPrint.FloatValue(
                    "Base damage",
                    c => c.As<BaseGunComponent>().bulletData.baseDamage, formatter: TextFormatter.HitPoints),
                ComponentToPrint.FloatValue("Range",
                                            c => c.As<BaseGunComponent>()
                                                  .bulletData.timeToLive
                                                  * c.As<BaseGunComponent>()
                                                     .bulletData.speed),
                ComponentToPrint.FloatValue("Firing rate",
                                            c => 1f
                                                 / c.As<BaseGunComponent>()
                                                    .cooldownTime, formatter: TextFormatter.PerSecond),
                ComponentToPrint.FloatValue("Energy for 1 shot",
                                            c => c.As<BaseGunComponent>()
                                                  .PowerDrainedPerShot,
                                            moreIsBetter: false, formatter: TextFormatter.KiloJoules),
                ComponentToPrint.FloatValue("Accuracy",
                                            c => c.As<BaseGunComponent>()
                                                  .AverageAccuracy,
                                            formatter: v => $"{v:P1}"),
                ComponentToPrint.FloatValue("Velocity",
                                            c => c.As<BaseGunComponent>()
                                                  .bulletData.speed),
                ComponentToPrint.FloatValue("Damage per second",
                                            c => c.As<BaseGunComponent>()
                                                  .DamagePerSecond, formatter: TextFormatter.HitPointsPerSecond),
                ComponentToPrint.FloatValue("Avg power drain",
                                            c => c.As<BaseGunComponent>()
                                                  .PowerDrainPerSecond,
                                            moreIsBetter: false, formatter: TextFormatter.KiloWatts),
            }.Merge(base.ComponentStats);

        /// <summary>
        /// Example: a cooldown of 0.5 s gives 2 shots per second, so 10 kJ per shot drains 20 per
        /// second and a base damage of 30 yields 60 damage per second. A zero cooldown gives
        /// infinity under float division rather than an exception.
        /// </summary>
        private float ShotsPerSecond => 1f / cooldownTime;

        float PowerDrainPerSecond => powerDrainedPerShot * ShotsPerSecond;

        public float DamagePerSecond => bulletData.baseDamage * ShotsPerSecond;

        /// <summary>
        /// Reports the average drain over continuous fire, not the per-shot cost.
        /// </summary>
        public float ComponentPowerDrain => PowerDrainPerSecond;
    }
}
