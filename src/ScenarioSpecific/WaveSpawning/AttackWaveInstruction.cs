/*
 * Holds one step of an attack wave: either a spawn of a prefab run as a coroutine on the spawner,
 * or a wait until the wave's spawned enemies are all destroyed. Ship count and pilot skill are
 * scaled by difficulty. IsComplete stays false until Invoke has run and any spawn coroutine has
 * finished, which lets AttackWave know when to move on.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.Common;
using LORVEVEX.Menu;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.WaveSpawning
{
    [Serializable]
    public class AttackWaveInstruction
    {
        [SerializeField]
        AttackWaveInstructionType type;

        [SerializeField]
        Transform prefab;

        [SerializeField]
        int spawnCount;

        [SerializeField]
        float spawnDelay;

        [SerializeField]
        float spawnRadiusMod = 10;

        [SerializeField]
        float pilotSkill01;

        bool isInvoked;
        Coroutine coroutine;

        public bool IsInvoked => isInvoked;
        /// <summary>
        /// Only spawn steps count toward the wave's ship count.
        /// </summary>
        public int ShipCount => type == AttackWaveInstructionType.SPAWN_OBJECT ? spawnCount : 0;
        /// <summary>
        /// The count is rounded up. For example, 5 ships on EASY gives ceil(2.5) = 3, and 3 ships
        /// on HARD gives ceil(3.6) = 4.
        /// </summary>
        public int ShipCountScaled
        {
            get
            {
                switch (MelvoVexSettings.Difficulty)
                {
                    case LORVEVEXDifficulty.EASY:
                        return Mathf.CeilToInt(ShipCount * 0.5f);
                    case LORVEVEXDifficulty.HARD:
                        return Mathf.CeilToInt(ShipCount * 1.2f);
                    default:
                        return ShipCount;
                }
            }
        }

        public void Invoke(AttackWaveSpawner spawner, List<Transform> spawnedShips)
        {
            isInvoked = true;
            if (type == AttackWaveInstructionType.SPAWN_OBJECT)
            {
                // The callback clears the handle when spawning ends. IsComplete uses that null
                // handle as its finished signal.
                coroutine = spawner.StartCoroutine(SpawnEnemy(spawner, spawnedShips, () =>
                {
                    coroutine = null;
                }));
            }
        }

        IEnumerator SpawnEnemy(AttackWaveSpawner spawner, List<Transform> spawnedShips, Action callback)
        {
            // Waits at least one frame: the first step runs inside StartCoroutine, before Invoke
            // keeps the handle, so a spawn with nothing to wait for would clear it too early.
            yield return spawnDelay > 0 ? new WaitForSeconds(spawnDelay) : null;

            // The scaled count is read again on every iteration.
            for (int i = 0; i < ShipCountScaled; ++i)
            {
                var enemy = UnityEngine.Object.Instantiate(prefab);

                enemy.GetComponent<ShipAI>().PilotSkill01 = PilotSkillScaled;
                if (enemy.GetComponent<RadarTarget>().race != Race.PLAYER)
                {
                    enemy.GetComponent<ShipAI>().CanTakeOrdersFromMapScreen = false;
                }

                enemy.transform.position = spawner.RandomPosition(spawnRadiusMod);
                enemy.gameObject.AddComponent<IsPartOfAttackWave>();

                spawnedShips.Add(enemy);

                // The spawner hook runs after the position and the tag are set, so an override
                // such as the scouts' can move the ship again.
                spawner.OnShipSpawnedFromInstruction(enemy);

                // There is no delay after the last ship, so completion follows right away.
                if (i < ShipCountScaled - 1)
                {
                    yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3));
                }
            }

            callback();
        }

        /// <summary>
        /// On EASY, skill is lowered and capped: 0.8 becomes 0.1, and 0.3 becomes 0. On HARD, it is
        /// raised and clamped, so 0.8 becomes 1.
        /// </summary>
        private float PilotSkillScaled {
            get
            {
                switch (MelvoVexSettings.Difficulty)
                {
                    case LORVEVEXDifficulty.EASY:
                        return Mathf.Clamp(pilotSkill01 - 0.5f, 0, 0.1f);
                    case LORVEVEXDifficulty.HARD:
                        return Mathf.Clamp01(pilotSkill01 + 0.3f);
                    default:
                        return pilotSkill01;
                }
            }
        }

        public bool IsComplete(List<Transform> spawnedShips)
        {
            if (!isInvoked)
            {
                return false;
            }

            if (coroutine != null)
            {
                return false;
            }

            // The check covers every ship spawned so far in this wave, including those from
            // earlier steps. Ships whose race is PLAYER and missing RadarTargets are ignored. An
            // empty list counts as done.
            if (type == AttackWaveInstructionType.WAIT_FOR_ENEMIES_TO_DIE)
            {
                return spawnedShips.Select(t => t.GetComponent<RadarTarget>()).Where(rt => rt != null)
                        // Player ships are ships which the player can control
                        .Where(r => r.race != Race.PLAYER)
                        .All(r => r.IsDestroyed);
            }

            // Any other step, including a finished spawn, is complete once invoked.
            return true;
        }

        bool IsShipWithdrawing(RadarTarget ship)
        {
            // Returns false when the ship has no ShipAI.
            return ship.FindComponent<ShipAI>().Select(ai => ai.CurrentBehavior is WithdrawBehavior).OrElse(false);
        }
    }
}
