/*
 * Marks an entity as a radar target and exposes its inspector-set detection, acquisition, noise
 * and obstruction parameters read-only. Start registers it with the scene's radar target registry,
 * and OnDestroy unregisters it. Setting IsDestroyed to true raises RaiseDestroyedEvent and then
 * unregisters; setting it to false only clears the flag. Awake caches the SpaceShip on the same
 * object, which stays null when there is none.
 */
using System;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.Common {
    [RequireComponent(typeof(NamedObject))]
    public class RadarTarget : GuidHolder {
        public event EventHandler RaiseDestroyedEvent;

        public Race race;
        public bool hideWhenInsideSOI;

        public bool IsOpaqueForObstruction => isOpaqueForObstruction;
        public bool IsWellKnown => isWellKnown;
        public bool UseComplexObstructionLogic => useComplexObstructionLogic;
        public float DetectionDifficulty => detectionDifficulty;
        public float AcquireDifficulty => acquireDifficulty;
        public float Noise => noise;
        public float SemiDetectionDifficulty => semiDetectionDifficulty;
        public float ObstructionSize => obstructionSize;

        [SerializeField]
        private float detectionDifficulty;
        [SerializeField]
        private float acquireDifficulty;
        [SerializeField]
        private float noise;
        [SerializeField]
        private float obstructionSize;
        [SerializeField]
        private float semiDetectionDifficulty;
        [SerializeField]
        private bool useComplexObstructionLogic;
        [SerializeField]
        private bool isWellKnown;
        [SerializeField]
        private bool isOpaqueForObstruction;
        [SerializeField]
        private Sprite mapIcon;
        public Sprite MapIcon => mapIcon;
        
        [SerializeField]
        private bool isDestroyed;
        public bool DontShowOnMap { get => dontShowOnMap; set => dontShowOnMap = value; }
        [SerializeField] private bool dontShowOnMap;
        
        public bool IsDestroyed {
            get => isDestroyed;
            set {
                isDestroyed = value;
                // Every true assignment raises the event and calls Unregister again, even if the
                // target was already destroyed.
                if (!value) return;
                // The event args are null, so handlers must not read them.
                RaiseDestroyedEvent?.Invoke(this, null);
                EntityManagers.Instance.radarTargets.Unregister(this);
            }
        }

        public string DebugName => (isDestroyed ? "destroyed " : "") + gameObject.name;
        
        private void Awake() {
            components = GetComponent<SpaceShip>();
        }
        
        protected override void Start() {
            // Registration waits until Start, after the base class's Start has run.
            base.Start();
            EntityManagers.Instance.radarTargets.Register(this);
        }

        private void OnDestroy() {
            // The null check lets the object be destroyed when no manager instance exists.
            if (EntityManagers.Instance != null) {
                EntityManagers.Instance.radarTargets.Unregister(this);
            }
        }

        private SpaceShip components;
        public SpaceShip Components => components;
    }
}
