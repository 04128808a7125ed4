/*
 * Contract for warp coil equipment that both stores and consumes power: maximum warp speed,
 * acceleration distance, drain at full warp, speed for a given power, and galaxy maximum and
 * cruise speeds.
 */
using UnityEngine;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.ShipHUD.ComponentStats;

namespace LORVEVEX.ShipSystems.Equipment
{
	public interface WarpcoilComponent : PowerStorageComponent, EquipmentGridFunctionalComponent,
		IComponentConsumesPower, IHasGuiName, IHasComponentStats
	{
		float warpMaxSpeed();
		float warpAccelerationDistance();
		float powerDrainAtFullWarp();
		float speedAtGivenPower(float power);
		AnimationCurve powerDrainAtSpeedMod(); //0-1 to 0-1
		float galaxyMaxSpeed();
		float galaxyCruiseSpeed();
	}
}
