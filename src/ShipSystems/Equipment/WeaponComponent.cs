/*
 * Contract for weapon equipment: local position and rotation, a prefab, and a connected transform.
 */
using UnityEngine;
namespace LORVEVEX.ShipSystems.Equipment{
	public interface WeaponComponent : EquipmentGridFunctionalComponent, IHasGuiName {
		Vector3 localPosition();
		Vector3 localRotation();
		Transform prefab();
		Transform connectedObject();
	}
}
