/*
 * Contract pairing a cargo item with a settable count and read-only volume.
 */
namespace LORVEVEX.ShipSystems.Inventory{
	public interface ItemStoredInCargoBay {
		CargoBayItem Item {get;set;}
		int Count {get;set;}
		float Volume {get;}
	}
}
