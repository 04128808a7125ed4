/*
 * A serializable snapshot of a ship for the galaxy view: display name, map icon, race, prefab,
 * destroyed flag and equipment grid components. FromSpaceShip builds a new snapshot through
 * UpdateFromSpaceShip, which also refreshes an existing snapshot in place from a live ship.
 */
using System;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.GalaxyView {
    [Serializable]
    public class ShipData {
        [SerializeField] private string name;
        [SerializeField] private Sprite mapIcon;
        [SerializeField] private Race race;
        [SerializeField] private Transform prefab;
        [SerializeField] private bool isDestroyed;
        [SerializeField] private SerializedEquipmentGridComponent[] equipmentGridComponents;

        public static ShipData FromSpaceShip(SpaceShip ship) {
            var result = new ShipData();
            result.UpdateFromSpaceShip(ship);
            return result;
        }

        public void UpdateFromSpaceShip(SpaceShip ship) {
            // Uses the NamedObject display name when the ship has one, and otherwise the
            // GameObject's name.
            name = ship.FindComponent<NamedObject>().Select(no => no.displayName).OrElse(ship.gameObject.name);
            mapIcon = ship.RadarTarget.MapIcon;
            race = ship.RadarTarget.race;
            // A ship spawned from this snapshot may not know its prefab; the snapshot keeps its own.
            prefab = ship.Prefab != null ? ship.Prefab : prefab;
            isDestroyed = ship.Damage.IsDestroyed;
            // The array is rebuilt from the ship's current grid components on each update, so
            // components removed from the ship drop out of the snapshot.
            equipmentGridComponents = ship.Grids.Components.Select(SerializedEquipmentGridComponent.Make).ToArray();
        }

        public string Name => name;

        public Sprite MapIcon => mapIcon;

        public Transform Prefab => prefab;

        public Race Race => race;

        public bool IsDestroyed => isDestroyed;
    }
}
