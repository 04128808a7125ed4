/*
 * Holds the runtime state of one storage unit built from a PowerStorage template, starting full.
 * Source and Drain act only while the unit is active, and each is capped by per-tick limits scaled
 * from the template. Both return the leftover amount the caller still has to place or find, so a
 * caller can chain them across several storages.
 */
using LORVEVEX.ShipSystems.Equipment;
using UnityExtensions;

namespace LORVEVEX.ShipSystems.Power {
    public class InstalledPowerStorage {
        private readonly PowerStorage template;
        private readonly PowerStorageComponent ownerComponent;

        private bool active;
        private float currentLevel;

        public float SpaceLeft => template.Capacity - currentLevel;
        public float CurrentLevel => currentLevel;
        public bool IsActive {
            get => active;
            set => active = value;
        }
        public bool IsFull => SpaceLeft.isNearZero();
        public string Name => template.Name;
        public bool IsWarp => template.IsWarp;
        public float Capacity => template.Capacity;
        public float MaxSourcePerTick => template.MaxSource * 0.033333335f;
        public float MaxDrainPerTick => template.MaxDrain * 0.033333335f;
        public PowerStorageComponent OwnerComponent => ownerComponent;

        public InstalledPowerStorage(PowerStorage template, PowerStorageComponent ownerComponent) {
            this.template = template;
            this.ownerComponent = ownerComponent;
            currentLevel = template.Capacity;
            // Emergency storages start inactive, so Source, Drain and MaxDrainAmount pass over
            // them until IsActive is set.
            active = !template.IsEmergency;
        }

        public float Source(float powerAmount) {
            if (!active || currentLevel >= template.Capacity) {
                return powerAmount;
            }

            float spaceLeft = template.Capacity - currentLevel;
            // With capacity 100, level 95, MaxSourcePerTick 10 and 20 offered, the offer is first
            // capped to 10 and then clipped to the 5 of space left, so 5 is stored and 15
            // returned.
            float actualPowerToUse = powerAmount > MaxSourcePerTick ? MaxSourcePerTick : powerAmount;
            // Cannot 'fill' EPS if there's not enough room to store the power.
            if (actualPowerToUse > spaceLeft) {
                actualPowerToUse = spaceLeft;
            }

            currentLevel += actualPowerToUse;

            return powerAmount - actualPowerToUse;
        }

        /// <summary>
        /// Works like Source but skips both the active flag and the per-tick source limit, so only
        /// the remaining space caps what is stored.
        /// </summary>
        public float SourceIgnoreLimits(float powerAmount) {
            if (currentLevel >= template.Capacity) {
                return powerAmount;
            }

            float spaceLeft = template.Capacity - currentLevel;
            float actualPowerToUse = powerAmount;
            if (actualPowerToUse > spaceLeft) {
                actualPowerToUse = spaceLeft;
            }

            currentLevel += actualPowerToUse;

            return powerAmount - actualPowerToUse;
        }

        public float Drain(float desiredAmount) {
            if (!active) {
                return desiredAmount;
            }

            // The cap from MaxDrainAmount keeps the level from going below zero: with level 3, a
            // drain limit above 3 and a request of 8, it removes 3 and returns 5 unmet.
            float actualPowerToUse = desiredAmount > MaxDrainAmount() ? MaxDrainAmount() : desiredAmount;
            currentLevel -= actualPowerToUse;

            return desiredAmount - actualPowerToUse;
        }

        public void DrainAllIgnoringLimit() {
            currentLevel = 0;
        }

        public float MaxDrainAmount() {
            if (!active) {
                return 0;
            }

            if (currentLevel > MaxDrainPerTick) {
                return MaxDrainPerTick;
            }

            return currentLevel;
        }

        public float MaxSourceAmount() {
            // Unlike MaxDrainAmount, this does not check the active flag.
            if (MaxSourcePerTick > SpaceLeft) {
                return SpaceLeft;
            }

            return MaxSourcePerTick;
        }

        public float RelativeCurrentPowerLevel() {
            // A capacity near zero reports 0 instead of dividing by it.
            if (!template.Capacity.isNotNearZero()) {
                return 0;
            }

            return currentLevel / template.Capacity;
        }

        public void ResetLevel() {
            currentLevel = template.Capacity;
        }
    }
}
