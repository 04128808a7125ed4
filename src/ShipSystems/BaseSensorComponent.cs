/*
 * Stores a sensor's tuning values set in the Unity inspector, split into encounter-mode and
 * galaxy-mode groups. The encounter-mode values and the active flag are exposed through plain
 * getter methods that return each field unchanged.
 */
using LORVEVEX.Common;
using LORVEVEX.ShipSystems.Equipment;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    public class BaseSensorComponent : EquipmentGridComponent,
        SensorComponent
    {
        /// <summary>
        /// Sensors start active unless the serialized value is changed.
        /// </summary>
        [SerializeField]
        private bool _isActive = true;

        [Header("Encounter mode stats")]
        [SerializeField]
        private float _activePower;

        [SerializeField]
        private float _maxRange;

        [SerializeField]
        private float _dropOffRange;

        [SerializeField]
        private float _powerModifierForAcquiredTarget;

        [SerializeField]
        private float _noisePenetrationMod01;

        [SerializeField]
        private float _passiveSemiDetectionLevel;

        [SerializeField]
        private float _passiveDetectionLevel;

        [SerializeField]
        private float _passiveAcquireLevel;

        /// <summary>
        /// The beam shape and the noise blip chance are AnimationCurves, so callers evaluate them
        /// at some input instead of reading a single number; the getters hand out the same curve
        /// objects.
        /// </summary>
        [SerializeField]
        private AnimationCurve _beamShape;

        [SerializeField]
        private float _semiDetectionBlipChance;

        [SerializeField]
        private AnimationCurve _noiseBlipChance;

        [Header("Galaxy mode stats")]
        [SerializeField]
        private float activeModeRange;

        [SerializeField]
        private float activeModeMaxPower;

        [SerializeField]
        private AnimationCurve powerModOverRange;

        [SerializeField]
        private float discoveryScannerStrength;

        /// <summary>
        /// The getters do no validation or scaling, so inspector values reach callers as entered.
        /// </summary>
        public float activePower() {
        	return _activePower;
        }

        public float maxRange() {
        	return _maxRange;
        }

        public float dropOffRange() {
        	return _dropOffRange;
        }

        public float powerModifierForAcquiredTarget() {
        	return _powerModifierForAcquiredTarget;
        }

        public float noisePenetrationMod01() {
        	return _noisePenetrationMod01;
        }

        public float passiveSemiDetectionLevel() {
        	return _passiveSemiDetectionLevel;
        }

        public float passiveDetectionLevel() {
        	return _passiveDetectionLevel;
        }

        public float passiveAcquireLevel() {
        	return _passiveAcquireLevel;
        }

        public bool isActive() {
        	return _isActive;
        }

        public UnityEngine.AnimationCurve beamShape() {
        	return _beamShape;
        }

        public float semiDetectionBlipChance() {
        	return _semiDetectionBlipChance;
        }

        public UnityEngine.AnimationCurve noiseBlipChance() {
        	return _noiseBlipChance;
        }
	}
}
