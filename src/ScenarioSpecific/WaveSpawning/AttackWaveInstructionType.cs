/*
 * Serializable attack-wave step kinds: spawn an object, or wait for enemies to die.
 */
using System;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.WaveSpawning
{
    [Serializable]
    public enum AttackWaveInstructionType
    {
        SPAWN_OBJECT,
        WAIT_FOR_ENEMIES_TO_DIE
    }
}
