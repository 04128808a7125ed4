/*
 * Spawns enemy waves around this object. A coroutine wakes every 10 seconds, culls distant
 * enemies, and schedules a clear-out under special conditions. It then spawns a wave of random
 * size once canSpawnEnemies passes and the wave timer has expired. Enemies are found only by their
 * name prefix, which spawnEnemy sets. Subclasses adjust the checks, placement and post-spawn steps
 * through the virtual methods.
 */
using System.Collections;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems;
using LORVEVEX.OuterSpace;
using UnityEngine;

namespace LORVEVEX.Utility
{
    /// <summary>
    /// Spawns enemies that mindlessly follow (currently hacky) orders
    /// </summary>
    [RequireComponent(typeof(Steering))]
    public class SpawnEnemies : MonoBehaviour
    {
        public GameObject enemyPrefab;
        public int minWaveSize = 1;
        public int maxWaveSize = 4;
        public float minSpawnRadius;
        public float maxSpawnRadius;
        public float minDelayBetweenWavesSeconds = 120;
        public float maxDelayBetweenWavesSeconds = 300;
        public float delayBetweenSpawningIndividualShips = 0;
        /// <summary>
        /// Measured from this spawner's position; enemies farther away than this are destroyed on
        /// the next 10-second tick.
        /// </summary>
        public float distanceAtWhichEnemiesAreDiscarded = 8000;

        public const string ENEMY_NAME = "enemy";
        /// <summary>
        /// Starts at 1, so names run "enemy 1", "enemy 2" and so on, and it never resets.
        /// </summary>
        private int enemyCounter = 1;
        private bool destructionOfEnemiesScheduled;
        private float nextWaveSpawnTime = 0;

        private static System.Collections.Generic.List<RadarTarget> getLivingEnemies()
        {
            // Any radar target whose name begins with "enemy" counts, including ones this spawner
            // did not create.
            return EntityManagers.Instance.radarTargets.All().Where(t => t.name.StartsWith(ENEMY_NAME)).ToList();
        }

        /// <summary>
        /// Returns whether or not there are any enemies currently active in the game
        /// world.
        /// </summary>
        public static bool areEnemiesAlive()
        {
            return getLivingEnemies().Count > 0;
        }

        // Use this for initialization
        void Start()
        {
            StartCoroutine(manageEnemiesLoop());
        }

        public virtual IEnumerator OnEnemySpawned(GameObject enemy)
        {
            yield break;
        }

        private IEnumerator manageEnemiesLoop()
        {
            setupNextWaveTime();

            while (true)
            {
                // The checks run only on this 10-second tick, so a wave can start up to 10 seconds
                // after its timer expires.
                yield return new WaitForSeconds(10);

                destroyEnemiesThatAreFarAway();
                destroyEnemiesWhenPlayerEntersSpecialConditions();

                if (!canSpawnEnemies())
                {
                    continue;
                }

                if (Time.time < nextWaveSpawnTime)
                {
                    continue;
                }

                // Integer Random.Range excludes its upper bound, so the +1 makes maxWaveSize
                // reachable: with 1 and 4, a wave has 1 to 4 ships.
                for(int waveSize = UnityEngine.Random.Range(minWaveSize, maxWaveSize + 1); waveSize > 0; waveSize--)
                {
                    spawnEnemy();
                    if (delayBetweenSpawningIndividualShips > 0)
                    {
                        yield return new WaitForSeconds(delayBetweenSpawningIndividualShips);
                    }
                }
                // The timer is reset only after a wave, so a wave skipped by canSpawnEnemies
                // spawns as soon as the checks pass.
                setupNextWaveTime();
            }
        }

        private void destroyEnemiesThatAreFarAway()
        {
            getLivingEnemies().ForEach((e) =>
            {
                if (Vector3.Distance(transform.position, e.transform.position) > distanceAtWhichEnemiesAreDiscarded)
                {
                    Destroy(e.gameObject);
                }
            });
        }

        private void setupNextWaveTime()
        {
            // Float Random.Range includes both ends, so with the defaults of 120 and 300 the next
            // wave comes 120 to 300 seconds from now.
            nextWaveSpawnTime = Time.time + minDelayBetweenWavesSeconds + Random.Range(0, maxDelayBetweenWavesSeconds - minDelayBetweenWavesSeconds);
        }

        protected virtual bool canSpawnEnemies()
        {
            // All four must hold: no living enemy, not warping, not in orbit, and no special
            // conditions at this position.
            return !areEnemiesAlive() && !GetComponent<Steering>().isWarping && !GetComponent<Steering>().IsInOrbit && SpecialConditions.SpecialConditionsForPoint(transform.position).Count() == 0;
        }

        private void destroyEnemiesWhenPlayerEntersSpecialConditions()
        {
            if (!destructionOfEnemiesScheduled &&
                areEnemiesAlive() &&
                SpecialConditions.SpecialConditionsForPoint(transform.position).Count() > 0)
            {
                StartCoroutine(destroyEnemiesAfterDelay());
            }
        }

        private void Update()
        {
            // The SpawnEnemy action spawns one enemy on demand, ignoring every check and the wave
            // timer.
            if (RootLogic.Player.GetButtonDown(ATWI.Action.SpawnEnemy))
            {
                spawnEnemy();
            }
        }

        protected virtual GameObject spawnEnemy()
        {
            GameObject enemy = Instantiate(enemyPrefab);
            // getLivingEnemies matches on this "enemy N" name. Changing the prefix here without
            // changing ENEMY_NAME would hide spawned ships from every check.
            enemy.name = "enemy " + enemyCounter;

            ShipAI ai = enemy.AddComponent<ShipAI>();
            ai.HostileRaces.Add(Race.PLAYER);

            enemy.transform.position = randomPosition();
            enemy.GetComponent<RadarTarget>().race = Race.PIRATES;
            enemy.tag = "Untagged";
            enemyCounter++;

            StartCoroutine(OnEnemySpawned(enemy));

            return enemy;
        }

        // temporary spawn code to solve challenge doesn't allow editor work on spawn state machine
        protected virtual Vector3 randomPosition()
        {
            // Each axis gets a magnitude between minSpawnRadius and maxSpawnRadius and a random
            // sign. With 100 and 200, each axis is offset by ±100 to ±200.
            float randomX = Random.Range(minSpawnRadius, maxSpawnRadius);
            if (Random.value < 0.5f)
            {
                randomX *= -1f;
            }
            float randomY = Random.Range(minSpawnRadius, maxSpawnRadius);
            if (Random.value < 0.5f)
            {
                randomY *= -1f;
            }
            float randomZ = Random.Range(minSpawnRadius, maxSpawnRadius);
            if (Random.value < 0.5f)
            {
                randomZ *= -1f;
            }
            return new Vector3(transform.position.x + randomX, transform.position.y + randomY, transform.position.z + randomZ);
        }

        private IEnumerator destroyEnemiesAfterDelay()
        {
            // Prevents a second concurrent run. The flag is cleared after the wait whether or not
            // any enemies were removed.
            if (!destructionOfEnemiesScheduled)
            {
                destructionOfEnemiesScheduled = true;
                yield return new WaitForSeconds(30);

                // Checked again after 30 seconds, so enemies survive if the spawner has left the
                // special conditions in the meantime.
                if (SpecialConditions.SpecialConditionsForPoint(transform.position).Count() > 0)
                {
                    getLivingEnemies().ForEach((e) => Destroy(e.gameObject));
                }

                destructionOfEnemiesScheduled = false;
            }
        }
    }
}
