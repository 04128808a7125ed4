/*
 * Tracks one tick's power budget, split into generated power and power that may be drawn from
 * storage. TakePower spends generated power first, and its DrainResult reports how much of the
 * grant must be drained from storage. ReturnUnusedPower adds unspent amounts back to the generated
 * pool.
 */
namespace LORVEVEX.ShipSystems.Power {
    public struct PowerFlux {
        private float powerGenerated;
        private float powerThatCanBeDrained;
        private float initialTotalCapacity;
        public float InitialTotalCapacity => initialTotalCapacity;

        public PowerFlux(float powerGenerated, float powerThatCanBeDrained) {
            this.powerGenerated = powerGenerated;
            this.powerThatCanBeDrained = powerThatCanBeDrained;
            initialTotalCapacity = powerGenerated + powerThatCanBeDrained;
        }

        public float PowerLeft() => powerGenerated + powerThatCanBeDrained;
        public float GeneratedPowerLeft() => powerGenerated;

        public void ReturnUnusedPower(float amount) {
            powerGenerated += amount;
        }

        public DrainResult TakePower(float amount) {
            float generatedBefore = powerGenerated;
            float drainedBefore = powerThatCanBeDrained;
            // The test is strictly greater than zero, so a request equal to the generated power
            // falls through and is granted with a deficit of 0.
            if (powerGenerated - amount > 0) {
                powerGenerated -= amount;
                return new DrainResult(amount, 0);
            }

            float deficit = amount - powerGenerated;
            powerGenerated = 0;
            if (powerThatCanBeDrained - deficit > 0) {
                powerThatCanBeDrained -= deficit;
                return new DrainResult(amount, deficit);
            }

            powerThatCanBeDrained = 0;
            // When the total falls short, everything left is granted: with 2 generated, 3
            // drainable and a request of 10, it gives 5, of which 3 must be drained.
            return new DrainResult(generatedBefore + drainedBefore, drainedBefore);
        }
    }

    public struct DrainResult {
        public DrainResult(float powerGiven, float powerThatNeedsToBeDrained) {
            PowerGiven = powerGiven;
            PowerThatNeedsToBeDrained = powerThatNeedsToBeDrained;
        }
        
        public float PowerGiven { get; }
        public float PowerThatNeedsToBeDrained { get; }
    }
}
