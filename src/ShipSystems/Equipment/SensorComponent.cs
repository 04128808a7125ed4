using UnityEngine;

namespace LORVEVEX.ShipSystems.Equipment{
	public interface SensorComponent : EquipmentGridFunctionalComponent, IHasGuiName
	{
		/// <summary>
		/// Power drawn while the sensor is active; see isActive.
		/// </summary>
		float activePower();
		float maxRange (); // no human limitations etc, all machine limits
		// Below this range the sensor can gain the translations
		float dropOffRange ();
		/// <summary>
		/// Only meaningful once a target has been acquired.
		/// </summary>
		float powerModifierForAcquiredTarget();
		float noisePenetrationMod01();
		float passiveSemiDetectionLevel();
		float passiveDetectionLevel();
		float passiveAcquireLevel();
		bool isActive();
		AnimationCurve beamShape();

		float semiDetectionBlipChance();
		AnimationCurve noiseBlipChance ();
	}
}
