/*
 * Drives a list of attack waves for a scene. While it is active, Update runs the current wave and
 * moves to the next when that wave completes, raising begin and cleared events along the way.
 * AttackWaveInstruction uses this spawner to run its coroutines, pick random positions, and report
 * each spawned ship through OnShipSpawnedFromInstruction. It can also kill ships that are
 * withdrawing far from the spawn centre.
 */
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.UnityExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.WaveSpawning
{
    /// <summary>
    /// On a wave-begun event, PitTime is the current wave's remaining countdown, which is already
    /// zero or below. On a cleared event, it is the next wave's pit time, or -1 after the last
    /// wave.
    /// </summary>
    public struct AttackWaveEvent
    {
        public AttackWaveEvent(int waveIndex, AttackWave wave, float pitTime)
        {
            WaveIndex = waveIndex;
            Wave = wave;
            PitTime = pitTime;
        }

        public int WaveIndex { get; }
        public AttackWave Wave { get; }
        public float PitTime { get; }
    }

    /// <summary>
    /// Marks a ship as spawned by a wave. Instructions add it, and scene logic can find wave ships
    /// by it.
    /// </summary>
    public class IsPartOfAttackWave : MonoBehaviour
    { }

    public class AttackWaveSpawner : MonoBehaviour
    {
        [SerializeField]
        Transform spawnCenter;

        [SerializeField]
        float spawnMinRadius;

        [SerializeField]
        float spawnMaxRadius;

        [SerializeField]
        AttackWave[] attackWaves;

        [SerializeField]
        int currentAttackWave;

        [SerializeField]
        bool isActive;

        [SerializeField]
        bool cleanUpWithdrawingShips;

        [SerializeField]
        float cleanUpWithdrawingShipsDistance = 2000;

        private List<Transform> allSpawnedShips = new List<Transform>();

        public bool IsActive {
            get
            {
                return isActive;
            }

            set
            {
                isActive = value;
            }
        }

        public int CurrentAttackWave => currentAttackWave;
        public int AttackWaveCount => attackWaves.Length;
        public AttackWave CurrentWave => attackWaves[currentAttackWave];

        public float CurrentPitTime => currentAttackWave < attackWaves.Length ? attackWaves[currentAttackWave].PitTime : -1;
        public float NextPitTime => currentAttackWave < attackWaves.Length - 1 ? attackWaves[currentAttackWave + 1].PitTime : -1;

        public int ShipCount => attackWaves.Sum(w => w.ShipCount);
        public bool IsComplete => attackWaves.All(w => w.IsComplete());

        /// <summary>
        /// Callers get a copy, so changing it does not affect the spawner's list.
        /// </summary>
        public List<Transform> AllSpawnedShips => allSpawnedShips.Select(x => x).ToList();

        public event EventHandler<Transform> RaiseShipSpawnedEvent;
        public event EventHandler<AttackWaveEvent> RaiseWaveBegunEvent;
        public event EventHandler<AttackWaveEvent> RaiseWaveClearedEvent;


        void Update()
        {
            // Nothing runs while inactive or during the first second of game time.
            if (!isActive || Time.time < 1)
            {
                return;
            }

            HandleAttackWaveLogic();

            if (cleanUpWithdrawingShips)
            {
                RemoveWithdrawnShips();
            }
        }

        public void OnWaveBegun(AttackWave wave)
        {
            RaiseWaveBegunEvent?.Invoke(this, MakeWaveEvent());
        }

        /// <summary>
        /// Does nothing once every wave has passed. Otherwise it skips the countdown and switches
        /// the spawner on.
        /// </summary>
        public void ForceBeginCurrentWave()
        {
            if (CurrentAttackWave >= AttackWaveCount)
            {
                return;
            }

            attackWaves[currentAttackWave].ForceBegin();
            this.isActive = true;
        }

        public Vector3 RandomPosition(float radiusMod)
        {
            // The direction is uniform over a sphere, and the distance lies between the min and
            // max radius multiplied by radiusMod. For example, min 10, max 20 and mod 10 gives a
            // distance of 100 to 200.
            return spawnCenter.position + UnityEngine.Random.onUnitSphere * (UnityEngine.Random.Range(spawnMinRadius, spawnMaxRadius) * radiusMod);
        }

        public virtual void OnShipSpawnedFromInstruction(Transform ship)
        {
            allSpawnedShips.Add(ship);
            RaiseShipSpawnedEvent?.Invoke(this, ship);
        }

        /// <summary>
        /// Once the index passes the last wave, nothing more happens.
        /// </summary>
        void HandleAttackWaveLogic()
        {
            if (currentAttackWave < 0 || currentAttackWave >= attackWaves.Length)
            {
                return;
            }

            var wave = attackWaves[currentAttackWave];
            wave.Update(this);

            if (wave.IsComplete())
            {
                // The event is raised before the index moves on, so NextPitTime refers to the wave
                // that follows the cleared one.
                RaiseWaveClearedEvent?.Invoke(this, new AttackWaveEvent(currentAttackWave, attackWaves[currentAttackWave], NextPitTime));
                ++currentAttackWave;
            }
        }

        AttackWaveEvent MakeWaveEvent() => new AttackWaveEvent(currentAttackWave, attackWaves[currentAttackWave], CurrentPitTime);

        /// <summary>
        /// Distance is measured from the spawn centre, not from the player. Matching ships are
        /// destroyed by dealing maximum damage straight to HP.
        /// </summary>
        void RemoveWithdrawnShips()
        {
            allSpawnedShips.Select(t => t.GetComponent<RadarTarget>())
                .Where(s => s != null && !s.IsDestroyed)
                .Where(s => s.GetComponent<ShipAI>() != null)
                .Where(s =>
                    s.GetComponent<ShipAI>().CurrentBehavior is LORVEVEX.AI.Behaviors.WithdrawBehavior
                    && spawnCenter.transform.DistanceTo(s) >= cleanUpWithdrawingShipsDistance
               ).ToList()
                .ForEach(s => { Debug.Log("Enemy " + s.GetComponent<NamedObject>().displayName + " has withdrawn"); s.GetComponent<Damage>().dealDamageStraightToHp(float.MaxValue); }
               );
        }
    }
}
