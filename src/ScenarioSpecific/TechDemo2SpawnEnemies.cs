/*
 * Enemy spawner for the scenario. Spawning is allowed only while a player ship exists and its
 * reference body's name does not contain "station", in any case. Each spawned enemy gets an attack
 * order on the player ship after the end of the frame.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using System.Collections;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific
{
    public class TechDemo2SpawnEnemies : SpawnEnemies
    {
        protected override bool canSpawnEnemies()
        {
            if (!EntityManagers.Instance.PlayerShipPresent)
            {
                return false;
            }
            // If the chain gives no reference body, OrElse(true) allows spawning.
            return EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<Steering>())
                .Select(st => st.getReferenceBody())
                .Select(body => !body.name.ToLower().Contains("station")).OrElse(true);
        }

        public override IEnumerator OnEnemySpawned(GameObject enemy)
        {
            yield return new WaitForEndOfFrame();
            enemy.GetComponent<ShipAI>().AddOrder(
                        new AttackOrder(EntityManagers.Instance.PlayerShip.GetComponent<RadarTarget>()));
        }
    }
}
