/*
 * Acts as a thruster component that supplies only turn rates: every speed, acceleration,
 * afterburner, inertia, fuel and power member returns zero, so it reports turning ability with no
 * thrust, fuel or power cost. Description returns a fixed message instead of building stats.
 */
using System.Collections.Generic;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    // Used for non-functional items on turrets
    public class BaseSimpleCoreComponent : EquipmentGridComponent,
                                             ThrusterComponent,
                                             IComponentConsumesPower
    {
        [SerializeField]
        public Vector3 _turnRates;

        public override string Description(
            EquipmentGridComponent comparedToComponent = null,
            IEnumerable<ComponentToPrint>
                additionalStats = null) =>
            $"Turret component should never be visible in GUI";

        public float MaxSpeed => 0;
        public float MaxSpeedReverse => 0;
        public Vector3 Acceleration => Vector3.zero;

        /// <summary>
        /// This is the only non-zero value the class can report, and it comes straight from the
        /// serialized field.
        /// </summary>
        public Vector3 TurnRates => _turnRates;

        public float PowerDrainAtFullThrottle => 0;
        public float AfterburnerAcceleration => 0;
        public float AfterburnerMaxSpeed => 0;
        public float AfterburnerPowerDrain => 0;

        public float InertiaCompensatorPower => 0;

        public float PowerDrainAtThrottle(float throttle) => 0;

        public float AfterburnerInertiaCompPower => 0;

        public float FuelConsumptionAtFullPower => 0;

        public float AfterburnerFuelConsumption => 0;

        public float ComponentPowerDrain => 0;
    }
}
