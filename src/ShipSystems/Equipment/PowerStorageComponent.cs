/*
 * Contract for equipment-grid parts that expose an array of power storages, a GUI name and stats
 * for display.
 */
using UnityEngine;
using UnityEngine.Assertions;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.ShipHUD.ComponentStats;

namespace LORVEVEX.ShipSystems.Equipment {
	public interface PowerStorageComponent : EquipmentGridFunctionalComponent, IHasGuiName, IHasComponentStats {
		PowerStorage[] PowerStorages();
	}
}
