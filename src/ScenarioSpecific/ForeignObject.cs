/*
 * Links a ship object spawned in an encounter to its entry in a ShipToken's ContainedShips list.
 * Update uses that link to copy the live SpaceShip state back into that ShipData.
 */
using LORVEVEX.GalaxyView;
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific
{
    [System.Serializable]
    public class ForeignObject
    {
        [SerializeField] private Transform obj;
        [SerializeField] private ShipToken token;
        [SerializeField] private int shipDataIndex;

        public ForeignObject(Transform obj, ShipToken token, int shipDataIndex)
        {
            this.obj = obj;
            this.token = token;
            this.shipDataIndex = shipDataIndex;
        }

        public void Update()
        {
            ShipData.UpdateFromSpaceShip(SpaceShip);
        }

        public Transform Obj => obj;
        public ShipToken Token => token;
        public int ShipDataIndex => shipDataIndex;
        public ShipData ShipData => token.ContainedShips[shipDataIndex];
        /// <summary>
        /// Unity's null check also treats a destroyed transform as null, so this yields null after
        /// destruction.
        /// </summary>
        public SpaceShip SpaceShip => obj == null ? null : obj.GetComponent<SpaceShip>();
    }
}
