/*
 * Starship AI whose TargetFilter accepts a known object only when its radar target's GameObject is
 * the serialized player ship. The PlayerShip property lets that reference be set at runtime.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific
{
    public class TechDemo3DestroyerAI : StarshipAI
    {
        [SerializeField]
        private GameObject playerShip;
        public GameObject PlayerShip { get => playerShip; set => playerShip = value; }

        [SerializeField]
        private GameObject pirateBase;
        [SerializeField]
        private float preferredDistanceToPlayer;

        [SerializeField]
        private float maxDistanceToBase;
        [SerializeField]
        private float minDistanceToBase;
        public override System.Func<KnownObject, bool> TargetFilter()
            => ko => ko.RadarTarget.gameObject == playerShip;
    }
}
