/*
 * Holds one attack wave: a countdown followed by a sequence of instructions. The spawner calls
 * Update once per frame. Update moves forward by at most one instruction per call, and the wave is
 * complete once the last instruction reports done.
 */
using LORVEVEX.Common;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.WaveSpawning
{
    [Serializable]
    public class AttackWave
    {
        [SerializeField]
        AttackWaveInstruction[] instructions;

        [SerializeField]
        int currentInstruction;

        [SerializeField]
        float pitTime;

        float completionTime = -1;

        bool isComplete;
        bool hasBegun;

        List<Transform> spawnedShips = new List<Transform>();

        public float PitTime => pitTime;
        public bool HasBegun => hasBegun;

        public int ShipCount => instructions.Sum(i => i.ShipCount);

        public void Update(AttackWaveSpawner spawner)
        {
            if (isComplete)
            {
                return;
            }

            if (pitTime > 0)
            {
                // The serialized pitTime is used up in place, so once a wave has begun its PitTime
                // reads zero or below.
                pitTime -= Time.deltaTime;
                return;
            }

            if (!hasBegun)
            {
                spawner.OnWaveBegun(this);
                hasBegun = true;
            }

            // Each instruction is invoked only once. The wave keeps checking it on later frames
            // until it reports complete. All instructions of the wave share spawnedShips.
            var instr = instructions[currentInstruction];
            if (!instr.IsInvoked)
            {
                instr.Invoke(spawner, spawnedShips);
            }

            if (instr.IsComplete(spawnedShips))
            {
                ++currentInstruction;
                if (currentInstruction >= instructions.Length)
                {
                    isComplete = true;
                }
            }
        }

        public bool IsComplete()
        {
            return isComplete;
        }

        public void ForceBegin()
        {
            // Setting pitTime to zero lets the next Update begin the wave immediately.
            pitTime = 0;
        }
    }
}
