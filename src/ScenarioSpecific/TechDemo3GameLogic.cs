/*
 * Runs the third tech demo battle: it picks the player ship variant and destroyer tuning from the
 * difficulty, watches for the end of the fight, then scores it and hands the results to the
 * game-over scene. Start launches two coroutines in the same frame. lateStart wires the chosen
 * ship into the destroyer, the allied fighters, the targeting and the damage counter.
 * storyLogicLoop polls every 1.5 seconds and starts gameOver once. gameOver reads the battle
 * recorder, the spawner and the damage counter to build the score.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.Menu;
using LORVEVEX.ScenarioSpecific.AI;
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityExtensions;

namespace LORVEVEX.ScenarioSpecific
{
    public class TechDemo3GameLogic : BaseGameSceneLogic
    {
        [SerializeField]
        Transform playerShip;
        [SerializeField]
        Transform playerShipHard;
        [SerializeField]
        TechDemo3DestroyerAI pirateDestroyer;
        [SerializeField]
        BattleEventRecorder battleEventRecorder;
        [SerializeField]
        TechDemo3SpawnScouts pirateFighterSpawner;
        int pirateFighterCount;

        [SerializeField]
        Transform[] alliedFighters;
        /// <summary>
        /// Accumulates damage from every Damage component hooked to it in lateStart. Its total is
        /// read only when the score is computed.
        /// </summary>
        readonly PlayerDamageCounter playerDamageCounter = new PlayerDamageCounter();

        class PlayerDamageCounter
        {
            public float totalDamageTaken { get; private set; }

            /// <summary>
            /// Results that are null are skipped, so they add nothing to the total.
            /// </summary>
            public void OnDamage(object sender, DamageResult result)
            {
                if (result != null)
                {
                    totalDamageTaken += result.damageTaken;
                }
            }
        }

        const float STORY_LOGIC_INTERVAL = 1.5f;

        void Start()
        {
            StartCoroutine(lateStart());
            StartCoroutine(storyLogicLoop());
        }

        IEnumerator lateStart()
        {
            Debug.Log(MelvoVexSettings.Difficulty);
            // By default the hard variant is the one to hide. On HARD the roles swap, so
            // playerShip then points at the hard variant and the normal ship is hidden instead.
            var playerShipToDestroy = playerShipHard;
            switch (MelvoVexSettings.Difficulty)
            {
                case LORVEVEXDifficulty.EASY:
                // The default label shares EASY's branch, so any difficulty not listed gets the
                // EASY attack profile.
                default:
                    pirateDestroyer.AttackProfile = new Vector3(0, 0.4f, 0);
                    break;
                case LORVEVEXDifficulty.NORMAL:
                    pirateDestroyer.AttackProfile = new Vector3(0, -0.15f, 0);
                    break;
                case LORVEVEXDifficulty.HARD:
                    pirateDestroyer.AttackProfile = new Vector3(0, -0.3f, 0);
                    playerShipToDestroy = playerShip;
                    playerShip = playerShipHard;
                    break;
            }
            // The unused variant is both deactivated and flagged destroyed on its RadarTarget.
            playerShipToDestroy.gameObject.SetActive(false);
            playerShipToDestroy.gameObject.GetComponent<RadarTarget>().IsDestroyed = true;
            // These assignments must come after the switch so that the destroyer, the PlayerShip
            // component and every allied fighter refer to the ship chosen for this difficulty.
            pirateDestroyer.PlayerShip = playerShip.gameObject;
            playerShip.gameObject.AddComponent<PlayerShip>();
            alliedFighters.ForEach(f => f.GetComponent<TechDemo3PlayerShipAI>().LightDestroyer = playerShip);
            yield return new WaitForEndOfFrame();

            ToastMessage.Show("Destroy the pirate destroyer");
            pirateFighterCount = this.pirateFighterSpawner.ShipCount;
            // Every Damage part under the chosen ship reports into the same counter, so hits on
            // any part add to one total.
            foreach (var dmg in playerShip.GetComponentsInChildren<Damage>())
            {
                dmg.RaiseDamageTakenEvent += playerDamageCounter.OnDamage;
            }


            // The destroyer is force-detected by the player's sensor, and the result becomes the
            // player's current target.
            playerShip.GetComponent<Targeting>().Target =
                playerShip.GetComponent<Sensor>().ForceDetectObject(pirateDestroyer.GetComponent<LORVEVEX.Common.RadarTarget>());
            foreach (var f in alliedFighters)
            {
                f.GetComponent<ShipAI>().AddOrder(new LORVEVEX.AI.Orders.EscortOrder(playerShip.GetComponent<RadarTarget>()));
            }
        }


        IEnumerator storyLogicLoop()
        {
            while (true)
            {
                // Rebuilt every tick: living Steering objects tagged with IsPartOfAttackWave,
                // meaning ships spawned by an attack wave instruction.
                var allSpawnedScouts = FindObjectsOfType<Steering>().Where(s => !s.GetComponent<Damage>().IsDestroyed && s.GetComponent<IsPartOfAttackWave>() != null).ToList();
                // Withdrawing scouts more than 3000 units from the player ship are killed
                // outright. They were already collected above, so they still count as alive for
                // the check below until the next tick.
                allSpawnedScouts.Where(s => s.GetComponent<ShipAI>() != null).Where(
                    s => s.GetComponent<ShipAI>().CurrentBehavior is WithdrawBehavior
                    && s.transform.DistanceTo(playerShip) > 3000
                ).ToList().ForEach(s => { Debug.Log("Scout " + s.name + " has withdrawn"); s.GetComponent<Damage>().dealDamageStraightToHp(float.MaxValue); }
                );



                // The battle ends when the player ship dies, or when the destroyer is dead and no
                // wave ship is left. yield break stops the loop, so gameOver starts only once.
                if (playerShip.GetComponent<Damage>().IsDestroyed ||
                     (pirateDestroyer.GetComponent<Damage>().IsDestroyed && !allSpawnedScouts.Any())
                 )
                {
                    StartCoroutine(gameOver());
                    yield break;
                }

                yield return new WaitForSeconds(STORY_LOGIC_INTERVAL);
            }

        }

        /// <summary>
        /// Hides the HUD canvas, waits 5 seconds, fades to black over 2.5 seconds, then scores the
        /// fight and loads the game-over scene on top.
        /// </summary>
        IEnumerator gameOver()
        {
            EntityManagers.Instance.Canvas.enabled = false;

            yield return new WaitForSeconds(5f);
            EntityManagers.Instance.starshipCameraControl.gameObject.AddComponent<CameraFadeToBlack>().transitionTimeSeconds = 2.5f;
            yield return new WaitForSeconds(2.5f);
            var allFighters = alliedFighters.Select(t => t.GetComponent<RadarTarget>()).ToArray();
            var mySceneName = SceneManager.GetActiveScene().name;

            var piratedDestroyerDestroyed = pirateDestroyer.GetComponent<Damage>().IsDestroyed;

            // The && keeps .Value from being read unless the destroyer is dead. The kill is
            // credited to the player only when the recorded attacker matches the player's
            // GuidHolder Guid.
            bool pirateDestroyerDestroyedByPlayer = piratedDestroyerDestroyed
                && battleEventRecorder.WhoKilled(pirateDestroyer.GetComponent<RadarTarget>()).Value.AttackerId == playerShip.GetComponent<GuidHolder>().Guid;
            // Kills made by allied fighters are summed, at one point each.
            var pointsForAllFightersKilled = allFighters.Select(n => battleEventRecorder.GetNumberOfKills(n)).Sum();
            // Pirate fighters are counted when they are destroyed and the recorded killer matches
            // the player's RadarTarget Guid. When no killer is recorded, the ship is not counted.
            var pirateFightersKilledByPlayer = pirateFighterSpawner.AllSpawnedShips
                .Select(s => s.GetComponent<RadarTarget>()).Where(rt => rt.IsDestroyed)
                .Where(rt => battleEventRecorder.WhoKilled(rt).Select(r => r.AttackerId == playerShip.GetComponent<RadarTarget>().Guid).OrElse(false))
                .Count();

            var playerDamageTaken = Mathf.FloorToInt(this.playerDamageCounter.totalDamageTaken);
            var playerFightersLost = allFighters.Count(f => f.IsDestroyed);
            // For example: the destroyer is killed by the player (1000 + 500), allies make 4 kills
            // (+4), the player kills 3 fighters (+150), one ally is lost (-150) and 120.7 damage
            // is floored to 120. The score is 1384, and neither bonus below applies.
            var score = (piratedDestroyerDestroyed ? 1000 : 0)
                + (pirateDestroyerDestroyedByPlayer ? 500 : 0)
                + pointsForAllFightersKilled
                + pirateFightersKilledByPlayer * 50
                - playerFightersLost * 150
                - playerDamageTaken;

            if (playerFightersLost == 0)
            {
                score += 200;
            }
            if (playerDamageTaken == 0)
            {
                score += 1000;
            }

            // Each label repeats the score terms above, so any change to the points must be made
            // in both places.
            var scoreFields = new Dictionary<string, string>() {
                ["Mission"] = piratedDestroyerDestroyed ? "Accomplished (+1000)" : "Failed",
                ["Pirate Cruiser"] = piratedDestroyerDestroyed
                    ? (pirateDestroyerDestroyedByPlayer ? "Killed by player (+500)" : "Killed by fighters")
                    : "Not killed",
                ["Fighters killed by player"] = pirateFightersKilledByPlayer > 0 ? $"{pirateFightersKilledByPlayer} (+{pirateFightersKilledByPlayer * 50}, (+50 each))" : "None",
                ["Fighters killed by other ships"] = pointsForAllFightersKilled > 0 ? $"{pointsForAllFightersKilled} (+{pointsForAllFightersKilled}, (+1 each))" : "None",
                ["Friendly fighters lost"] = playerFightersLost == 0 ? "None (+200)" : $"{playerFightersLost} (-{playerFightersLost * 150} (-150 each))",
                ["Damage taken by player"] = playerDamageTaken == 0 ? "None (+1000)" : $"{playerDamageTaken} (-{playerDamageTaken} (subtracted from score)",
                ["Final score"] = $"{score}"
            };

            // The scene name was captured before this load. In the callback, First throws if no
            // root object of the game-over scene carries GameOverData or GameOverLogic.
            var loadOperation = SceneManager.LoadSceneAsync(RootLogic.GameOverSceneName, LoadSceneMode.Additive);
            loadOperation.completed += (op) =>
            {
                var gameOverScene = SceneManager.GetSceneByName(RootLogic.GameOverSceneName);

                var rootObjects = gameOverScene.GetRootGameObjects();

                var gameOverData = rootObjects.First(obj => obj.GetComponent<GameOverData>() != null).GetComponent<GameOverData>();
                gameOverData.Fields = scoreFields;

                var gameOverLogic = rootObjects.First(obj => obj.GetComponent<GameOverLogic>() != null).GetComponent<GameOverLogic>();
                gameOverLogic.GameScene = mySceneName;
            };
        }
    }
}
