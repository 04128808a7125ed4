/*
 * Holds serialized generator settings that InstalledPowerGenerator reads. The testing factory sets
 * only the rate, so fuel use stays 0 and ConsumeFuel always reports full satisfaction.
 */
using System;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Power {
    [Serializable]
    public class PowerGenerator {
        [SerializeField]
        private float generationRate;

        [SerializeField]
        private float fuelUse;

        public float GenerationRate => generationRate;
        public float FuelUse => fuelUse;


        public static PowerGenerator CreateInstanceForTesting(float generationRate) {
            return new PowerGenerator {generationRate = generationRate};
        }
    }
}
