/*
 * Contract for power-consuming thruster equipment: forward and reverse speed caps, acceleration
 * and turn rates as vectors, power drain at full or a given throttle, afterburner acceleration,
 * speed and drain, inertia compensator power in normal and afterburner modes, and fuel
 * consumption.
 */
using UnityEngine;
using UnityEngine.Assertions;
using LORVEVEX.ShipSystems.Power;

namespace LORVEVEX.ShipSystems.Equipment {
	public interface ThrusterComponent : IComponentConsumesPower, EquipmentGridFunctionalComponent, IHasGuiName
	{
		float MaxSpeed { get; }
		float MaxSpeedReverse { get; }
		Vector3 Acceleration { get; }
		Vector3 TurnRates { get; }
		float PowerDrainAtFullThrottle { get; }
		float PowerDrainAtThrottle(float throttle);
		float AfterburnerAcceleration { get; }
		float AfterburnerMaxSpeed { get; }
		float AfterburnerPowerDrain { get; }
		float InertiaCompensatorPower { get; }
		float AfterburnerInertiaCompPower { get; }
		float FuelConsumptionAtFullPower { get; }
		float AfterburnerFuelConsumption { get; }
	}

}
