/*
 * Wraps the PowerGenerator template from its owning component and scales its rates by 0.033333335f
 * into per-tick amounts. ConsumeFuel records what fraction of the tick's fuel need was met, and
 * that fraction scales CurrentGenerationRatePerTick.
 */
using LORVEVEX.ShipSystems.Equipment;

namespace LORVEVEX.ShipSystems.Power {
    public class InstalledPowerGenerator {
        private readonly PowerGenerator template;
        private readonly PowerGeneratorComponent ownerComponent;

        private float fuelSatisfaction;

        public float GenerationRatePerTick => template.GenerationRate * 0.033333335f;
        public float CurrentGenerationRatePerTick => GenerationRatePerTick * fuelSatisfaction;
        public float FuelUsePerTick => template.FuelUse * 0.033333335f;
        public PowerGeneratorComponent OwnerComponent => ownerComponent;

        public float ConsumeFuel(float fuelAmount) {
            if (fuelAmount < FuelUsePerTick) {
                // A partial supply gives a proportional output: 0.5 fuel against a need of 2 sets
                // satisfaction to 0.25. A zero need counts as fully met, which avoids dividing by
                // zero.
                fuelSatisfaction = FuelUsePerTick == 0 ? 1 : fuelAmount / FuelUsePerTick;
                return fuelAmount;
            }

            fuelSatisfaction = 1;
            return FuelUsePerTick;
        }

        public InstalledPowerGenerator(PowerGeneratorComponent ownerComponent) {
            this.ownerComponent = ownerComponent;
            template = ownerComponent.PowerGenerator();
        }
    }
}
