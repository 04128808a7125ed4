/*
 * Holds a shield's serialized recharge settings and its maximum hit points per segment, keyed by
 * ShieldOrArmorIndex. HitPointsTotal adds up whichever segments the dictionary holds.
 * ComponentStats lists the damage model name, one strength row for each of the six possible
 * segments, then recharge rate, power drain and cooldown, followed by the base rows.
 * ComponentPowerDrain reports the drain at the full recharge rate.
 */
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using UnityEngine;
using UnityExtensions;
using static LORVEVEX.ShipHUD.ComponentStats.ComponentToPrint;

namespace LORVEVEX.ShipSystems
{
    public class BaseShieldComponent : EquipmentGridComponent,
                                       ShieldComponent,
                                       IComponentConsumesPower
    {
        [SerializeField]
        private float shieldCooldown;

        [SerializeField]
        private float maxShieldRechargeRate;

        [SerializeField]
        private float powerDrainAtMaxRechargeRate;

        [SerializeField]
        private int shieldRechargePowerPriority;

        [SerializeField]
        private ShieldOrArmorIndexFloatDictionary maxHitPoints;

        public float ShieldCooldown => shieldCooldown;
        public float MaxShieldRechargeRate => maxShieldRechargeRate;
        public float PowerDrainAtMaxRechargeRate => powerDrainAtMaxRechargeRate;
        public int ShieldRechargePowerPriority => shieldRechargePowerPriority;

        public ShieldOrArmorIndexFloatDictionary MaxHitPoints =>
            maxHitPoints;

        /// <summary>
        /// Example: a model holding only front 100 and back 50 totals 150, and the missing segments
        /// add nothing.
        /// </summary>
        public float HitPointsTotal =>
            maxHitPoints.dictionary.Values.SumOrZero();

        private List<ComponentToPrint> stats;

        public override List<ComponentToPrint> ComponentStats =>
            new List<ComponentToPrint>
            {
                new ComponentToPrint("Segments",
                                     c => c.As<BaseShieldComponent>()
                                           .MaxHitPoints
                                           .DamageModelName()),
                DescribeOneDamageModelSegment("front",
                                              ShieldOrArmorIndex.FRONT),
                DescribeOneDamageModelSegment("back",
                                              ShieldOrArmorIndex.BACK),
                DescribeOneDamageModelSegment("left",
                                              ShieldOrArmorIndex.LEFT),
                DescribeOneDamageModelSegment("right",
                                              ShieldOrArmorIndex.RIGHT),
                DescribeOneDamageModelSegment("top", ShieldOrArmorIndex.TOP),
                DescribeOneDamageModelSegment("bottom",
                                              ShieldOrArmorIndex.BOTTOM),
                FloatValue("Recharge rate",
                           c => c.As<BaseShieldComponent>()
                                 .maxShieldRechargeRate, formatter: TextFormatter.HitPointsPerSecond),
                FloatValue("Power drain",
                           c => c.As<BaseShieldComponent>()
                                 .powerDrainAtMaxRechargeRate,
                           moreIsBetter: false, formatter: TextFormatter.KiloWatts),
                FloatValue("Cooldown",
                           c => c.As<BaseShieldComponent>()
                                 .shieldCooldown,
                           moreIsBetter: false, formatter: TextFormatter.Seconds),
            }.Merge(base.ComponentStats);

        /// <summary>
        /// Unlike the reactor's check against its interface, this one requires BaseShieldComponent
        /// or a subclass of it.
        /// </summary>
        public override bool CanBeComparedTo(
            EquipmentGridComponent other) =>
            base.CanBeComparedTo(other) && other is BaseShieldComponent;

        /// <summary>
        /// Builds the strength row for one segment. A segment the model lacks yields
        /// Optional.Empty, so the dictionary indexer never runs on a missing key; in the example
        /// above the left, right, top and bottom rows come back empty.
        /// </summary>
        private static ComponentToPrint DescribeOneDamageModelSegment(
            string label, ShieldOrArmorIndex index) =>
            new ComponentToPrint($"Strength {label}", component =>
            {
                var shieldComp = component.As<BaseShieldComponent>();

                if (!shieldComp.MaxHitPoints.dictionary
                               .ContainsKey(index))
                {
                    return Optional<object>.Empty;
                }

                return Optional<object>.Of(
                    shieldComp.MaxHitPoints.dictionary[index]);
            }, null, true, true, TextFormatter.HitPoints,
                                 FloatComparer);

        /// <summary>
        /// The peak figure, reached when recharging at maxShieldRechargeRate.
        /// </summary>
        public float ComponentPowerDrain => powerDrainAtMaxRechargeRate;
    }
}
