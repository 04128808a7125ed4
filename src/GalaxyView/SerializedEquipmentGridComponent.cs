/*
 * A serializable snapshot of one equipment grid component: its object name, grid name, grid
 * position and assembly-qualified type name. Make captures these from a live component.
 * SpawnComponentObject rebuilds the component from the database prefab for the stored name, then
 * hands the snapshot to the new EquipmentGridComponent through UpdateFrom.
 */
using System;
using LORVEVEX.ShipSystems.Equipment;
using UnityEngine;

namespace LORVEVEX.GalaxyView {
    [Serializable]
    public class SerializedEquipmentGridComponent {
        
        [SerializeField]
        private string componentName;

        [SerializeField]
        private Vector2Int gridPosition;

        [SerializeField]
        private string gridName;

        [SerializeField]
        private string typeName;

        public static SerializedEquipmentGridComponent Make(EquipmentGridComponent component) {
            return new SerializedEquipmentGridComponent {
                componentName = component.name,
                gridPosition = component.GridPosition,
                gridName = component.GridName,
                typeName = component.GetType().AssemblyQualifiedName,
            };
        }

        public string ComponentName => componentName;

        public Vector2Int GridPosition => gridPosition;

        public string GridName => gridName;

        public string TypeName => typeName;

        /// <summary>
        /// The prefab is looked up by the saved object name, not by TypeName. The new object is
        /// parented to container and receives the saved grid data before it is returned.
        /// </summary>
        public GameObject SpawnComponentObject(Transform container) {
            var result = UnityEngine.Object.Instantiate(EquipmentGridComponentDatabase.Instance.GetPrefab(componentName), container);
            result.GetComponent<EquipmentGridComponent>().UpdateFrom(this);
            return result;
        }
    }
}
