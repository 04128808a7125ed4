/*
 * Holds serialized storage settings, namely capacity, source and drain limits, and emergency and
 * warp flags, which InstalledPowerStorage reads when it is built.
 */
using System;
using LORVEVEX.Attributes;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Power {
    [Serializable]
    public class PowerStorage {
        [SerializeField]
        private float capacity = 0;

        [SerializeField]
        private float maxDrain = 0;

        [SerializeField]
        private float maxSource = 0;

        [SerializeField]
        private bool isEmergency;

        [SerializeField]
        private bool isWarp;

        [SerializeField]
        private string name = "unnamed";

        [VisibleForTesting]
        public PowerStorage(float capacity, float maxSource, float maxDrain, bool isWarp = false) {
            this.capacity = capacity;
            this.maxSource = maxSource;
            this.maxDrain = maxDrain;
            this.isWarp = isWarp;
        }

        public float Capacity => capacity;
        public float MaxDrain => maxDrain;
        public float MaxSource => maxSource;
        public bool IsEmergency => isEmergency;
        public bool IsWarp => isWarp;
        public string Name => name;
    }
}
