/*
 * Represents a turret hardpoint on the equipment grid. It stores a TurretMode and a Guid that is
 * created on first read, and it reports the installed weapon's GUI name. When its connected object
 * is spawned, it tags that object with a HardpointOccupant that points back to this component. It
 * also sets the turret AI's single hostile race, based on the owning ship's race.
 */
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LORVEVEX.ShipSystems
{
    public class BaseTurretComponent : EquipmentGridComponentWithConnectedObject
    {
        [SerializeField] private TurretMode turretMode;
        [SerializeField] private string guid;
        
        public TurretMode TurretMode { get => turretMode; set => turretMode = value; }
        /// <summary>
        /// Returns "Empty" when nothing is connected. Otherwise it returns the name from the first
        /// BaseGunComponent found under the connected object.
        /// </summary>
        public string InstalledWeaponNameForGUI
        {
            get
            {
                if (_connectedObject == null)
                {
                    return "Empty";
                }
                
                return _connectedObject.GetComponentInChildren<BaseGunComponent>().GunGuiName;
            }
        }

        public string Guid
        {
            get
            {
                // An empty guid is replaced by a new one on first read and stored in the field, so
                // later reads return the same value.
                if (guid == "")
                {
                    guid = System.Guid.NewGuid().ToString();
                }

                return guid;
            }
        }

        /// <summary>
        /// The turret's definition: the component itself carries the Guid and, as every grid
        /// component does, the Icon.
        /// </summary>
        public BaseTurretComponent TurretDef => this;

        public override void SpawnConnectedObject(EquipmentGrid grid, Transform parent)
        {
            // The base spawn runs first, and the lines after it then use _connectedObject.
            base.SpawnConnectedObject(grid, parent);
            _connectedObject.gameObject.AddComponent<HardpointOccupant>().GridComponent = this;
            
            // The nearest RadarTarget above this turret decides the side. On a player ship the
            // turret treats Race.PIRATES as hostile; on any other ship it treats Race.PLAYER as
            // hostile. The list is cleared first, so only that one race remains.
            var race = transform.GetYoungestComponentInParents<RadarTarget>().race == Race.PLAYER ? Race.PIRATES : Race.PLAYER;
            _connectedObject.GetComponent<TurretAI>().HostileRaces.Clear();
            _connectedObject.GetComponent<TurretAI>().HostileRaces.Add(race);
        }
    }
}
