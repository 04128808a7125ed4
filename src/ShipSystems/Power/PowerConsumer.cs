namespace LORVEVEX.ShipSystems.Power {
	public interface PowerConsumer {
		/// <summary>
		/// Takes the whole system capacity so a consumer can scale its request to it.
		/// </summary>
		float CurrentPowerRequirement(float totalPowerSystemCapacity);
		// the power going to this component. always positive. negative should be used for energy going back to a power storage.
		float ConsumePower(float powerAmount, float totalPowerSystemCapacity);
		// Priority can be overriden by player input
		int GetPowerSystemPriority();
	}
}
