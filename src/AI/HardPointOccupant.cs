/*
 * Component that stores a reference to an equipment grid component, exposed through a read-write
 * property.
 */
using LORVEVEX.ShipSystems.Equipment;
using UnityEngine;
using UnityEngine.Serialization;

namespace LORVEVEX.AI
{
    public class HardpointOccupant : MonoBehaviour
    {
        /// <summary>
        /// Keeps values saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("hardpoint")] [SerializeField]
        private EquipmentGridComponentWithConnectedObject gridComponent;

        public EquipmentGridComponentWithConnectedObject GridComponent
        {
            get { return gridComponent; }
            set { gridComponent = value; }
        }
    }
}
