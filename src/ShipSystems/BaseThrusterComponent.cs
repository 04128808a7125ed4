/*
 * Holds a thruster's tuning values and exposes them as read-only properties: top speeds, per-axis
 * acceleration and turn rates, power drain, afterburner figures, inertia compensation and fuel
 * use. Nothing in this class writes these fields after they are deserialized. ComponentStats
 * builds HUD stat rows from the same fields and appends the base component's rows.
 * PowerDrainAtThrottle converts a signed throttle into a power draw, and reverse throttle is
 * scaled by the ratio of reverse to forward top speed.
 */
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.Serialization;

// ReSharper disable once CheckNamespace
namespace LORVEVEX.ShipSystems
{
    public class BaseThrusterComponent : EquipmentGridComponent, ThrusterComponent
    {
        /// <summary>
        /// FormerlySerializedAs lets values saved under the old underscore-prefixed names load into
        /// these renamed fields.
        /// </summary>
        [FormerlySerializedAs("_maxSpeed"), SerializeField]
        private float maxSpeed;
        [FormerlySerializedAs("_maxSpeedReverse"), SerializeField]
        private float maxSpeedReverse;
        /// <summary>
        /// Per-axis acceleration. The stats show only its z component, under "Thrust".
        /// </summary>
        [FormerlySerializedAs("_acceleration"), SerializeField]
        private Vector3 acceleration;
        [FormerlySerializedAs("_turnRates"), SerializeField]
        private Vector3 turnRates;
        [FormerlySerializedAs("_powerDrainAtFullThrottle"), SerializeField]
        private float powerDrainAtFullThrottle;
        [FormerlySerializedAs("_afterburnerAcceleration"), SerializeField]
        private float afterburnerAcceleration;
        [FormerlySerializedAs("_afterburnerMaxSpeed"), SerializeField]
        private float afterburnerMaxSpeed;
        [FormerlySerializedAs("_afterburnerPowerDrain"), SerializeField]
        private float afterburnerPowerDrain;
        [FormerlySerializedAs("_intertiaCompensatorPower"), SerializeField]
        private float intertiaCompensatorPower;
        [FormerlySerializedAs("_afterburnerIntertiaCompPower"), SerializeField]
        private float afterburnerIntertiaCompPower;

        [SerializeField]
        private float fuelConsumptionAtFullPower;
        [SerializeField]
        private float afterburnerFuelConsumption;

        /// <summary>
        /// The list is rebuilt on every get and then merged with the base class's rows. Each row
        /// reads its value from the component it is given, cast with
        /// As&lt;BaseThrusterComponent&gt;(), rather than from this instance. The fuel and power
        /// rows pass two extra positional arguments (null, false) that the other rows leave at
        /// their defaults.
        /// </summary>
        public override List<ComponentToPrint> ComponentStats =>
            ListExtensions
                .Merge(
                    new List<ComponentToPrint>
                    {
                        ComponentToPrint.FloatValue("Max speed",                c => c.As<BaseThrusterComponent>().maxSpeed),
                        ComponentToPrint.FloatValue("Thrust",                   c => c.As<BaseThrusterComponent>().acceleration.z,              formatter: TextFormatter.KiloNewtons),
                        ComponentToPrint.FloatValue("Afterburner speed",        c => c.As<BaseThrusterComponent>().afterburnerMaxSpeed),
                        ComponentToPrint.FloatValue("Afterburner thrust",       c => c.As<BaseThrusterComponent>().afterburnerAcceleration,     formatter: TextFormatter.KiloNewtons),
                        ComponentToPrint.FloatValue("Turn rates",               c => VectorAverage(c.As<BaseThrusterComponent>().turnRates),    formatter: TextFormatter.DegreesPerSecond),
                        ComponentToPrint.FloatValue("Inertia comp",             c => c.As<BaseThrusterComponent>().intertiaCompensatorPower,    formatter: TextFormatter.KiloNewtons),
                        ComponentToPrint.FloatValue("Fuel use",                 c => c.As<BaseThrusterComponent>().fuelConsumptionAtFullPower,  null, false, formatter: TextFormatter.LitersPerSecond),
                        ComponentToPrint.FloatValue("Afterburner fuel use",     c => c.As<BaseThrusterComponent>().afterburnerFuelConsumption,  null, false, formatter: TextFormatter.LitersPerSecond),
                        ComponentToPrint.FloatValue("Power drain",              c => c.As<BaseThrusterComponent>().powerDrainAtFullThrottle,    null, false, formatter: TextFormatter.KiloWatts)
                    }, base.ComponentStats);

        /// <summary>
        /// Collapses the three per-axis turn rates into one plain mean for the single "Turn rates"
        /// row. For example, rates of (30, 60, 90) give 60.
        /// </summary>
        private static float VectorAverage(Vector3 vector)
        {
            return (vector.x + vector.y + vector.z) / 3f;
        }

        public float MaxSpeed => maxSpeed;
        public float MaxSpeedReverse => maxSpeedReverse;
        public Vector3 Acceleration => acceleration;
        public Vector3 TurnRates => turnRates;
        public float PowerDrainAtFullThrottle => powerDrainAtFullThrottle;
        public float AfterburnerAcceleration => afterburnerAcceleration;
        public float AfterburnerMaxSpeed => afterburnerMaxSpeed;
        public float AfterburnerPowerDrain => afterburnerPowerDrain;
        public float InertiaCompensatorPower => intertiaCompensatorPower;

        /// <summary>
        /// Forward throttle scales linearly, so 0.5 with a full-throttle drain of 100 gives 50.
        /// Negative throttle is negated into a positive draw and then multiplied by maxSpeedReverse
        /// / maxSpeed. For example, a throttle of -0.5 with drain 100, reverse speed 20 and max
        /// speed 40 gives 50 * 0.5 = 25. A throttle of exactly 0 returns 0 and does no division.
        /// </summary>
        public float PowerDrainAtThrottle(float throttle)
        {
            if (throttle > 0)
            {
                return throttle * powerDrainAtFullThrottle;
            }
            if (throttle < 0)
            {
                return -(throttle * powerDrainAtFullThrottle) * (maxSpeedReverse / maxSpeed);
            }
            return 0f;
        }

        public float AfterburnerInertiaCompPower => afterburnerIntertiaCompPower;

        /// <summary>
        /// Reports the full-throttle drain, not the draw at the current throttle.
        /// </summary>
        public float ComponentPowerDrain => powerDrainAtFullThrottle;

        public float FuelConsumptionAtFullPower => fuelConsumptionAtFullPower;
        public float AfterburnerFuelConsumption => afterburnerFuelConsumption;
    }
}
