/*
 * Contract for items a cargo bay can hold: volume, label, description, icon and GUI name.
 */
using System;
using UnityEngine;
using LORVEVEX.ShipSystems.Equipment;

namespace LORVEVEX.ShipSystems.Inventory {
	public interface CargoBayItem : IHasGuiName {
		float Volume { get; }
		String Label { get; }
		String Description { get; }
		Sprite Icon { get; }
	}
}
