/*
 * Runs a station-defense scenario. It places the player ship by difficulty and waits until the
 * entity managers report a player ship. Only then does it subscribe to wave, damage and
 * destruction events. Each spawned wave ship gets its orders at the end of the frame. Losing the
 * station or the player ship builds score fields, attaches a camera near the killer, and three
 * seconds later loads the game-over scene additively, which receives those fields through a
 * one-shot sceneLoaded handler. Public CustomAction methods drive the repair, upgrade and
 * wave-start menu actions, each paired with an Init method that sets its price, label or enabled
 * state.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.Menu;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.ShipHUD;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityExtensions;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace LORVEVEX.ScenarioSpecific {
    [RequireComponent(typeof(AttackWaveSpawner))]
    public class TechDemo1GameLogic : BaseGameSceneLogic {
        #region Member variables

        #region Serialized

        /// <summary>
        /// Distance band around the station for RandomPosition, which multiplies a random radius in
        /// this range by its radiusMod.
        /// </summary>
        private const float SPAWN_MIN_RADIUS = 100f, SPAWN_MAX_RADIUS = 150f;

        /// <summary>
        /// Used on any difficulty other than HARD; SetUpPlayerShipAndTutorial activates only the
        /// chosen ship.
        /// </summary>
        [SerializeField, HeaderAttribute("Player & station"), FormerlySerializedAs("playerShipPrefab")] private Transform hercPlayerShip;
        [SerializeField] private Transform interceptorPlayerShip;
        [SerializeField] private RadarTarget station;
        /// <summary>
        /// Ordered tiers: nextStationLevel indexes the next tier to buy, and RepairStation also
        /// repairs Damage components under each tier's container.
        /// </summary>
        [SerializeField] private TD1StationUpgradeTier[] stationUpgradeTiers;

        [Header("Attack waves"), SerializeField]
        private float stationToPlayerAttackerRatio = 0.75f;

        [SerializeField, HeaderAttribute("Misc")]
        private Camera gameOverCameraPrefab;

        [SerializeField]
        private StarshipCameraControl starshipCameraControl;

        [SerializeField]
        private BattleEventRecorder battleEventRecorder;

        [SerializeField, UsedImplicitly]
        private TD1Bounty[] bounties;

        #endregion

        private Canvas canvas;
        private RadarTarget playerShip;
        
        private bool isGameOver;
        private float startTime;
        private float gameOverTimer = 3f;
        private Camera gameOverCam;
        /// <summary>
        /// Index of the next tier to buy, so it also counts the tiers bought; it equals
        /// stationUpgradeTiers.Length once all are bought.
        /// </summary>
        private int nextStationLevel;

        private float totalStationDamage;
        private int stationRepairCount;
        
        private Dictionary<string, string> scoreFields;
        
        private AttackWaveSpawner waveSpawner;
        /// <summary>
        /// Can be -1, which the score screen clamps to 0, and can reach AttackWaveCount, which the
        /// wave action treats as all waves done.
        /// </summary>
        private int CurrentAttackWave => waveSpawner.CurrentAttackWave;
        private int AttackWaveCount => waveSpawner.AttackWaveCount;
        
        public Vector3 StationPosition => station.transform.position;
        public RadarTarget Station => station;

        #endregion

        private void Awake() {
            waveSpawner = GetComponent<AttackWaveSpawner>();
            // Taken here, so the elapsed time on the score screen includes the setup wait in
            // Start.
            startTime = Time.time;
        }

        /// <summary>
        /// The spawner is switched off first so no wave runs during setup or the tutorial;
        /// ResumeAfterTutorial switches it back on. The loop polls at each end of frame, and events
        /// raised before the subscriptions below are not handled.
        /// </summary>
        private IEnumerator Start() {
            waveSpawner.IsActive = false;
            SetUpPlayerShipAndTutorial();

            while (!EntityManagers.Instance || !EntityManagers.Instance.PlayerShipPresent) {
                yield return new WaitForEndOfFrame();
            }

            canvas = EntityManagers.Instance.Canvas;
            
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += OnRadarTargetDestroyed;

            // Sums the station's damage for the score screen; a null result adds zero.
            station.GetComponent<Damage>().RaiseDamageTakenEvent += (sender, result) => totalStationDamage += result?.damageTaken ?? 0f;

            waveSpawner.RaiseWaveClearedEvent += OnAttackWaveCleared;
            waveSpawner.RaiseShipSpawnedEvent += OnAttackWaveShipSpawned;
            waveSpawner.RaiseWaveBegunEvent += OnAttackWaveBegun;
        }

        /// <summary>
        /// The guards cover a manager that is already gone or a spawner that was never fetched.
        /// </summary>
        private void OnDestroy() {
            if (EntityManagers.Instance) {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= OnRadarTargetDestroyed;
            }

            if (waveSpawner != null) {
                waveSpawner.RaiseWaveClearedEvent -= OnAttackWaveCleared;
                waveSpawner.RaiseShipSpawnedEvent -= OnAttackWaveShipSpawned;
                waveSpawner.RaiseWaveBegunEvent -= OnAttackWaveBegun;
            }
        }

        private void OnAttackWaveBegun(object sender, AttackWaveEvent e) {
            // WaveIndex is zero-based, so index 0 shows "Wave 1".
            ShowToast($"Wave {e.WaveIndex + 1}", "Defend the space station!", 5f);
        }

        private void OnAttackWaveCleared(object sender, AttackWaveEvent e) {
            // With 5 waves, index 4 is the last. It shows the completion text with 30 passed as
            // the toast delay. Earlier waves show the pit time rounded to whole seconds.
            bool lastWave = e.WaveIndex >= AttackWaveCount - 1;
            string text = lastWave ? "You have completed the scenario. Congratulations!" : $"You have {e.PitTime:N0} seconds until next wave.";
            ShowToast($"Wave {e.WaveIndex + 1} cleared!", text, lastWave ?  30f : 5f);
        }

        private void OnAttackWaveShipSpawned(object sender, Transform ship) {
            // Orders are given in a coroutine so the ship's components are read at the end of the
            // frame.
            StartCoroutine(SetAIShipTarget(ship));
        }

        private void OnRadarTargetDestroyed(object sender, RadarTarget e) {
            // Once the game is over, later destructions neither retrigger EndScenario nor pay
            // bounties.
            if (isGameOver) {
                return;
            }

            if (e == station || e == playerShip) {
                EndScenario();
            } else {
                GiveBountyToPlayerIfApplicable(e);
            }
        }

        private void EndScenario() {
            if (SceneManager.GetSceneByName("td1 tutorial").isLoaded) {
                SceneManager.UnloadSceneAsync("td1 tutorial");
            }

            // The 3-second timer loads the game-over scene; BeginGameOverCutscene has already
            // registered the sceneLoaded handler that passes it the score.
            BeginGameOverCutscene();
            isGameOver = true;
            Observable.Timer(TimeSpan.FromSeconds(3d))
                      .Take(1)
                      .Subscribe(_ => SceneManager.LoadScene(RootLogic.GameOverSceneName, LoadSceneMode.Additive));
        }

        /// <summary>
        /// Pays only for pirates whose attackers include the player ship. It uses the first bounty
        /// whose target display name matches. With no match, nothing is paid.
        /// </summary>
        private void GiveBountyToPlayerIfApplicable(RadarTarget e) {
            if (e.race != Race.PIRATES) {
                return;
            }

            var damageComponent = e.GetComponent<Damage>();
            if (!damageComponent.Attackers.Contains(playerShip.GetComponent<RadarTarget>())) {
                return;
            }

            var targetName = e.GetComponent<NamedObject>().displayName;
            var bountyMatch = Array.Find(bounties, b => b.Target.displayName == targetName);
            if (bountyMatch != null) {
                PlayerWallet().Credits += bountyMatch.MoneyForDestroying;
            }
        }

        private CreditsHolder PlayerWallet() => playerShip.GetComponent<CreditsHolder>();

        /// <summary>
        /// Pausing for the tutorial also stops the spawner, and resuming restarts it.
        /// </summary>
        public override void PauseForTutorial() {
            base.PauseForTutorial();
            waveSpawner.IsActive = false;
        }

        public override void ResumeAfterTutorial() {
            base.ResumeAfterTutorial();
            waveSpawner.IsActive = true;
        }

        private void BeginGameOverCutscene() {
            EntityManagers.Instance.SceneLogic.DisableMouseSteering();
            // Whole seconds, so 125 seconds shows as "2m 5s".
            var elapsedTime = Mathf.FloorToInt(Time.time - startTime);
            var timeString = $"{elapsedTime / 60}m {elapsedTime % 60}s";

            var killCount = battleEventRecorder.GetNumberOfKills(playerShip);
            // Stops every behavior-driven AI so fighting does not go on during the cutscene.
            FindObjectsOfType<BehaviorDrivenAI>().ForEach(ai => ai.enabled = false);
            scoreFields = new Dictionary<string, string> {
                ["Waves cleared"]        = $"{Mathf.Max(0, CurrentAttackWave)} / {AttackWaveCount}",
                ["Kills"]                = killCount.ToString(),
                ["Credits earned"]       = TextFormatter.FormatPriceValue(PlayerWallet().TotalEarned),
                ["Credits spent"]        = TextFormatter.FormatPriceValue(PlayerWallet().TotalSpent),
                ["Station damage taken"] = $"{totalStationDamage:F0} hp",
                ["Station upgrades"]     = $"{nextStationLevel} / {stationUpgradeTiers.Length}",
                ["Station repairs"]      = $"{stationRepairCount}",
                ["Time"]                 = timeString
            };
            // Registered before the timer in EndScenario loads the scene; the handler removes
            // itself after one use.
            SceneManager.sceneLoaded += OnGameOverSceneLoaded;

            // Finds who killed the station if it is destroyed, otherwise the player ship. The
            // camera goes on that attacker, found by GUID, or on the player ship if there is none.
            // It sits 3 up and 20 back in that object's local space and looks at the victim's
            // position, or at the station.
            var deathEvent = FindObjectOfType<BattleEventRecorder>().WhoKilled(station.IsDestroyed ? station : playerShip);
            var cutsceneObject = deathEvent.FlatSelect(e => GuidHolder.FindByGuid(e.AttackerId)).OrElse(playerShip).gameObject;
            gameOverCam = Instantiate(gameOverCameraPrefab, cutsceneObject.transform);
            gameOverCam.transform.localPosition = new Vector3(0f, 3f, -20f);
            gameOverCam.transform.LookAt(deathEvent.Select(e => e.VictimPosition).OrElse(station.transform.position), cutsceneObject.transform.up);
            gameOverCam.gameObject.AddComponent<CameraFadeToBlack>().transitionTimeSeconds = 2.5f;
            
            // Swaps in the cutscene camera as main camera and hides the HUD canvas.
            starshipCameraControl.gameObject.SetActive(false);
            gameOverCam.tag = "MainCamera";
            canvas.enabled = false;
        }

        /// <summary>
        /// First throws if no root object has the component. With additive loading the game scene
        /// stays active, so GameScene gets the scenario scene's name.
        /// </summary>
        private void OnGameOverSceneLoaded(Scene scene, LoadSceneMode mode) {
            scene.GetRootGameObjects().First(obj => obj.GetComponent<GameOverData>() != null)
                 .GetComponent<GameOverData>().Fields = scoreFields;
            scene.GetRootGameObjects().First(obj => obj.GetComponent<GameOverLogic>() != null)
                 .GetComponent<GameOverLogic>().GameScene = SceneManager.GetActiveScene().name;
            SceneManager.sceneLoaded -= OnGameOverSceneLoaded;
        }

        private IEnumerator SetAIShipTarget(Transform aiShip) {
            yield return new WaitForEndOfFrame();

            ShipAI shipAI = aiShip.GetComponent<ShipAI>();
            // Pirates get an attack order. Other ships fly under the player as wing leader, escort
            // the station, ignore map-screen orders and may not withdraw.
            if (aiShip.GetComponent<RadarTarget>().race == Race.PIRATES) {
                shipAI.AddOrder(new AttackOrder(
                                    Random.value < stationToPlayerAttackerRatio ? station : RandomAlliedShip()));
            } else {
                shipAI.WingLeader = playerShip;
                shipAI.CanTakeOrdersFromMapScreen = false;
                shipAI.AddOrder(new EscortOrder(station));
                shipAI.ForbidBehaviors(typeof(WithdrawBehavior));
            }
        }

        /// <summary>
        /// Picks a random live PLAYER-race target other than the station, and falls back to the
        /// player ship if none is left.
        /// </summary>
        private RadarTarget RandomAlliedShip() {
            return EntityManagers.Instance.radarTargets.All()
                                 .Where(t => !t.IsDestroyed && t.race == Race.PLAYER && t != station)
                                 .RandomElement().OrElse(playerShip);
        }
        
        public void ShowToast(string bigText, string smallText = "", float delay = 5f) {
            ToastMessage.Show(bigText, smallText, null).WithDelay(delay);
        }

        private void SetUpPlayerShipAndTutorial() {
            var difficulty = MelvoVexSettings.Difficulty;
            // HARD gives the interceptor and 1000 credits, NORMAL 3000, and any other difficulty
            // 5000 with the other ship.
            var playerObject = difficulty == LORVEVEXDifficulty.HARD ? interceptorPlayerShip : hercPlayerShip;
            playerObject.gameObject.AddComponent<PlayerShip>();
            playerObject.gameObject.SetActive(true);
            playerShip = playerObject.GetComponent<RadarTarget>();
            // RandomPosition(1) puts the ship 100–150 units from the station, turned to face it.
            playerShip.transform.position = RandomPosition(1);
            playerShip.transform.LookAt(station.transform);

            if (!MelvoVexSettings.Td1SkipTutorial) {
                SceneManager.LoadSceneAsync("td1 tutorial", LoadSceneMode.Additive);
            }
            
            PlayerWallet().Credits = difficulty == LORVEVEXDifficulty.HARD ? 1000 :
                                     difficulty == LORVEVEXDifficulty.NORMAL ? 3000 :
                                     5000;
        }

        /// <summary>
        /// A radius of 120 with radiusMod 1 gives a point 120 units from the station in a random
        /// direction; radiusMod 2 would give 200–300.
        /// </summary>
        private Vector3 RandomPosition(float radiusMod)
            => station.transform.position + Random.onUnitSphere * (Random.Range(SPAWN_MIN_RADIUS, SPAWN_MAX_RADIUS) * radiusMod);

        #region Custom actions

        /// <summary>
        /// Repairs the station and all tier damage, charges the current price, then doubles it, so
        /// 500 becomes 1000, then 2000.
        /// </summary>
        [UsedImplicitly]
        public void RepairStation(CustomAction action) {
            station.GetComponent<Damage>().RepairAll();
            stationUpgradeTiers
               .SelectMany(t => t.Container.GetComponentsInChildren<Damage>())
               .ForEach(d => d.RepairAll());
            playerShip.GetComponent<CreditsHolder>().Credits -= action.Price;
            action.Price *= 2;
            stationRepairCount++;
        }
        
        [UsedImplicitly]
        public void UpgradeStation(CustomAction action) {
            // Buys the tier at nextStationLevel, then reruns the init so the action shows the next
            // price or is disabled.
            var nextTier = stationUpgradeTiers[nextStationLevel];
            nextTier.Container.gameObject.SetActive(true);
            playerShip.GetComponent<CreditsHolder>().Credits -= nextTier.Cost;
            ++nextStationLevel;
            InitStationUpgradeAction(action);
        }
        
        [UsedImplicitly]
        public void InitStationUpgradeAction(CustomAction action) {
            // Past the last tier, the action is relabelled, made free and disabled.
            if (nextStationLevel >= stationUpgradeTiers.Length) {
                action.Label = "No more upgrades available";
                action.Price = 0;
                action.IsEnabled = false;
                return;
            }
            
            action.Price = stationUpgradeTiers[nextStationLevel].Cost;
        }
        
        [UsedImplicitly]
        public void StartNextWave(CustomAction action) {
            // Starting a wave while paused for the tutorial aborts it through the object named
            // "Tutorial Logic".
            if (IsPausedForTutorial) {
                var tutorial = GameObject.Find("Tutorial Logic");
                if (tutorial != null) {
                    tutorial.GetComponent<TechDemo1Tutorial>().AbortTutorial();
                }
            }
            
            // After the last wave, the same action ends the scenario instead.
            if (CurrentAttackWave >= AttackWaveCount) {
                EndScenario();
                return;
            }

            waveSpawner.ForceBeginCurrentWave();
            InitStartNextWaveAction(action);
        }

        [UsedImplicitly]
        public void InitStartNextWaveAction(CustomAction action) {
            action.Price = 0;
            action.IsEnabled = CanStartNextWave();

            // Shows "Complete scenario" past the last wave or once the last wave is complete, and
            // "Start wave 1" while the spawner is off. If the current wave has not begun, it shows
            // that wave's countdown as two digits. Otherwise the current wave is running, so the
            // label names the one after: wave index 2 gives "Start wave 4".
            if (CurrentAttackWave >= AttackWaveCount || CurrentAttackWave == AttackWaveCount - 1 && waveSpawner.CurrentWave.IsComplete()) {
                action.Label = "Complete scenario";
            } else if (!waveSpawner.IsActive) {
                action.Label = "Start wave 1";
            } else if (!waveSpawner.CurrentWave.HasBegun) {
                action.Label = $"Start wave {CurrentAttackWave + 1} ({waveSpawner.CurrentPitTime:00})";
            } else {
                action.Label = $"Start wave {CurrentAttackWave + 2}";
            }
        }

        /// <summary>
        /// True at -1 and at AttackWaveCount; in between, only while the current wave has not
        /// begun.
        /// </summary>
        private bool CanStartNextWave() {
            if (CurrentAttackWave == -1) {
                return true;
            }

            if (CurrentAttackWave == AttackWaveCount) {
                return true;
            }
            
            return CurrentAttackWave < AttackWaveCount && !waveSpawner.CurrentWave.HasBegun;
        }

        [UsedImplicitly]
        public void InitStationRepairAction(CustomAction action) {
            // Checks only the station's own damage, not the upgrade tiers.
            action.IsEnabled = station.GetComponent<Damage>().IsDamaged();
        }

        #endregion
    }

    /// <summary>
    /// On purchase, UpgradeStation activates this container and charges this cost.
    /// </summary>
    [Serializable]
    public class TD1StationUpgradeTier {
        [SerializeField] private Transform container;
        [SerializeField] private int cost;

        public Transform Container => container;
        public int Cost => cost;
    }

    [Serializable]
    public class TD1Bounty
    {
        [SerializeField] private NamedObject target;
        [SerializeField] private int moneyForDestroying;

        public NamedObject Target => target;
        /// <summary>
        /// The scaled value: EASY ×1.3 and HARD ×0.8, rounded, so a base of 100 pays 130 or 80.
        /// </summary>
        public int MoneyForDestroying => MoneyForDestroyingScaled;

        public int MoneyForDestroyingScaled {
            get {
                switch (MelvoVexSettings.Difficulty) {
                    case LORVEVEXDifficulty.EASY:
                        return Mathf.RoundToInt(moneyForDestroying * 1.3f);
                    case LORVEVEXDifficulty.HARD:
                        return Mathf.RoundToInt(moneyForDestroying * 0.8f);
                    default:
                        return moneyForDestroying;
                }
            }
        }
    }
}
