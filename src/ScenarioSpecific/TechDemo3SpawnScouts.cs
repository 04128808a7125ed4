/*
 * Changes where spawned scouts appear: each one is placed at a fixed local offset from this
 * spawner, turned around, and given a take-off AI.
 */
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.ScenarioSpecific.AI;
using UnityEngine;
using LORVEVEX.Common;
using LORVEVEX.AI.Orders;

namespace LORVEVEX.ScenarioSpecific
{
    public class TechDemo3SpawnScouts : AttackWaveSpawner
    {
        public override void OnShipSpawnedFromInstruction(Transform ship)
        {
            // Base runs first, so the ship is listed and the spawn event fires while the ship is
            // still at the random position the instruction gave it.
            base.OnShipSpawnedFromInstruction(ship);

            ship.transform.position = transform.TransformPoint(new Vector3(0,-0.3f,-5f));
            ship.transform.localRotation = Quaternion.Euler(0, 180, 0);
            ship.gameObject.AddComponent<TechDemo3ScoutTakeOffAI>();
        }

    }
}
