/*
 * Runs the scenario's story. A coroutine started in Start wakes every 1.5 seconds and calls one
 * handler per area. Each handler checks the player ship's distance, its sphere of influence or its
 * sensor state, and sets one-shot flags so each story message and credit reward fires once.
 * Messages go into the comms dialog through coroutines that first wait for any open player message
 * modal, and each "then" action runs after the dialog stops reporting itself as shown. Acquiring
 * the pirate base stops the polling loop and plays an ending cutscene that finishes in gameOver,
 * which scores the flags and passes them to an additively loaded game-over scene.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System;
using LORVEVEX.OuterSpace;
using LORVEVEX.Utility;
using LORVEVEX.Menu;
using UnityEngine.SceneManagement;
using LORVEVEX.ShipHUD;
using System.Linq;
using System.Collections.Generic;
using static LORVEVEX.Common.RootLogic;
using LORVEVEX.Controllers;
using LORVEVEX.ShipSystems;

namespace LORVEVEX.ScenarioSpecific
{
    public class TechDemo2GameLogic : BaseGameSceneLogic
    {
        public PlayerMessageModal playerMessageModalPrefab;
        public Canvas canvas;
        public AsteroidField asteroidField;
        public PlayerShip playerShip;
        public GameObject spaceStation;

        public GameObject anomalousAsteroid;
        [SerializeField]
        private TechDemo2CommsMessageHolder commsMessageHolder;

        /// <summary>
        /// Stages of the escape-pod thread. handleNebulaStory only moves this forward, one stage at
        /// a time, and gameOver counts the pod as a secret only at DELIVERED_TO_STATION.
        /// </summary>
        private enum NebulaPodStoryState
        {
            NOT_DETECTED,
            DETECTED,
            RECOVERED,
            WAITING_FOR_MSG_FROM_STATION,
            RCVD_MSG_FROM_STATION,
            DELIVERED_TO_STATION
        }

        private bool playerEnteredAsteroidField = false;
        /// <summary>
        /// Set only on the first entry. Analysis needs the player inside the field at a poll more
        /// than 120 s later, e.g. entry at t=10 means the first in-field poll after t=130.
        /// </summary>
        private float timeWhenPlayerEnteredAsteroidField = 0f;
        private bool asteroidFieldAnalyzed = false;
        private bool asteroidAnomalySpotted = false;
        private bool asteroidAnomalyInvestigated = false;
        /// <summary>
        /// Kept so switchToEndingCutscene can stop this exact loop.
        /// </summary>
        private Coroutine storyLogicLoopRoutine;
        /// <summary>
        /// Poll period. It is also the step added to the proximity timers, so those count polls
        /// rather than real time: the sphere's "&gt;30" needs 21 polls in range (31.5 s), since 20
        /// polls give exactly 30.
        /// </summary>
        private const float STORY_LOGIC_INTERVAL = 1.5f;

        public Nebula nebula;
        public GameObject nebulaAsteroid;
        public GameObject nebulaEscapePod;
        private bool nebulaVisited = false;
        private bool nebulaAnalyzed = false;
        private NebulaPodStoryState nebulaPodState = NebulaPodStoryState.NOT_DETECTED;
        /// <summary>
        /// Recorded on first entry only. Analysis fires at an in-nebula poll more than 150 s later,
        /// even if the player left and came back in between.
        /// </summary>
        private float timePlayerFirstEnteredNebula;

        public Transform weirdSphere;
        private bool weirdSphereAnalyzed = false;
        /// <summary>
        /// Accumulated only while within 500 units and never reset, so separate visits add up.
        /// </summary>
        private float timeSpentNearWeirdShpere = 0f;

        public Transform roadster;
        public Transform planet;
        private bool roadsterAnalyzed = false;
        private float timeSpentNearRoadster = 0f;
        private float timeSpentNearPlanet = 0f;
        private bool planetVisited = false;
        private bool planetAnalyzed = false;

        public Transform pirateBase;
        private bool pirateBaseFound = false;

        [FormerlySerializedAs("OrbitingCamera")]
        public OrbitingCamera orbitingCamera;
        public GameObject endingScoutsPrefab;

        private bool gameIsOver = false;


        // Use this for initialization
        void Start()
        {
            // The loop waits before its first pass, so no handler runs until 1.5 s after Start.
            storyLogicLoopRoutine = StartCoroutine(storyLogicLoop());

            ToastMessage.Show("Find the pirate base");
        }

        protected override void doUpdate()
        {
            // Unity reports a destroyed ship as null too. gameIsOver keeps every later frame from
            // starting another game-over load.
            base.doUpdate();

            if (playerShip == null)
            {
                gameOver();
            }
        }

        private IEnumerator storyLogicLoop()
        {
            while (true)
            {
                yield return new WaitForSeconds(STORY_LOGIC_INTERVAL);
                handleAsteroidFieldStory();
                handleNebulaStory();
                handleSphereStory();
                handlePlanetStory();
                handlePirateBaseStory();
            }
        }

        private void handleAsteroidFieldStory()
        {
            // Every asteroid step needs the player inside the field.
            if (!playerIsIn(asteroidField))
            {
                return;
            }

            if (!playerEnteredAsteroidField)
            {
                playerEnteredAsteroidField = true;
                timeWhenPlayerEnteredAsteroidField = Time.time;

                showMessageThen(TD2MessageId.ENTER_ASTEROID_FIELD, () =>
                {
                    showToastAndGiveCredits("Asteroid field visited", 100);
                });
            }

            if (!asteroidFieldAnalyzed &&
                Time.time - timeWhenPlayerEnteredAsteroidField > 120f)
            {
                asteroidFieldAnalyzed = true;

                showMessageThen(TD2MessageId.ASTEROID_FIELD_ANALYSIS, () =>
                {
                    showToastAndGiveCredits("Asteroid field analyzed", 200);
                });
            }

            if (!asteroidAnomalySpotted &&
                playerHasDetected(anomalousAsteroid))
            {
                asteroidAnomalySpotted = true;
                showMessage(TD2MessageId.ANOMALOUS_ASTEROID_SPOTTED);
            }

            // Spotting must come first, but both can happen on the same poll: the flag set above
            // lets this check pass right away, and the two messages are started in order.
            if (asteroidAnomalySpotted &&
                !asteroidAnomalyInvestigated &&
                playerHasAcquired(anomalousAsteroid))
            {
                asteroidAnomalyInvestigated = true;
                showMessageThen(TD2MessageId.ANOMALOUS_ASTEROID_INVESTIGATED, () =>
                {
                    showToastAndGiveCredits("Crashed Scout found", 500);
                });
            }
        }



        /// <summary>
        /// Inside the nebula the handler covers the visit, the analysis, and pod detection and
        /// recovery. Outside, it carries a recovered pod on to the station.
        /// </summary>
        private void handleNebulaStory()
        {

            if (playerIsIn(nebula))
            {
                if (!nebulaVisited)
                {
                    timePlayerFirstEnteredNebula = Time.time;

                    nebulaVisited = true;
                    showMessageThen(TD2MessageId.NEBULA_VISITED, () =>
                    {
                        showToastAndGiveCredits("Nebula visited", 100);
                    });
                }

                if (!nebulaAnalyzed &&
                    Time.time - timePlayerFirstEnteredNebula > 150f)
                {
                    nebulaAnalyzed = true;
                    showMessageThen(TD2MessageId.NEBULA_ANALYSIS, () =>
                    {
                        showToastAndGiveCredits("Nebula analyzed", 300);
                    });
                }

                if (nebulaPodState == NebulaPodStoryState.NOT_DETECTED &&
                    playerHasDetected(nebulaEscapePod))
                {
                    showMessage(TD2MessageId.NEBULA_POD_DETECTED);
                    nebulaPodState = NebulaPodStoryState.DETECTED;
                }

                if (nebulaPodState == NebulaPodStoryState.DETECTED &&
                    playerHasAcquired(nebulaEscapePod))
                {
                    // The state moves on before the pod is destroyed. Later polls query the pod
                    // only while NOT_DETECTED, so the destroyed object is never passed to the
                    // sensor again.
                    nebulaPodState = NebulaPodStoryState.RECOVERED;
                    Destroy(nebulaEscapePod);

                    showMessageThen(TD2MessageId.NEBULA_POD_RECOVERED, () =>
                    {
                        showToastAndGiveCredits("Escape pod recovered", 500);
                    });
                }
            }
            else
            {
                if (nebulaPodState == NebulaPodStoryState.RECOVERED)
                {
                    // The station message comes 20 s after the player leaves the nebula. Its
                    // callback moves the state to RCVD_MSG_FROM_STATION once the dialog closes.
                    showMessageWithDelayThen(TD2MessageId.NEBULA_MESSAGE_FROM_STATION, 20f, () =>
                    {
                        nebulaPodState = NebulaPodStoryState.RCVD_MSG_FROM_STATION;
                    });
                    // Set on the same poll, so the RECOVERED branch cannot schedule the message
                    // again while the delayed coroutine is pending.
                    nebulaPodState = NebulaPodStoryState.WAITING_FOR_MSG_FROM_STATION;
                }

                // Delivery needs the player outside the nebula and within 1000 units of the
                // station.
                if (nebulaPodState == NebulaPodStoryState.RCVD_MSG_FROM_STATION &&
                    Vector3.Distance(playerShip.transform.position, spaceStation.transform.position) < 1000f)
                {
                    showMessageWithDelayThen(TD2MessageId.NEBULA_POD_DELIVERED, 5f, () =>
                    {
                        showToastAndGiveCredits("Survivor delivered", 1500);
                    });
                    // Set at once so the 5 s delayed delivery is not started again on the next
                    // poll.
                    nebulaPodState = NebulaPodStoryState.DELIVERED_TO_STATION;
                }
            }

        }

        private void handleSphereStory()
        {
            if (Vector3.Distance(playerShip.transform.position, weirdSphere.position) < 500f)
            {
                timeSpentNearWeirdShpere += STORY_LOGIC_INTERVAL;
            }

            if (!weirdSphereAnalyzed &&
                 timeSpentNearWeirdShpere > 30f)
            {
                showMessageThen(TD2MessageId.WEIRD_SPHERE_ANALYZED, () =>
                {
                    showToastAndGiveCredits("Weird sphere found", 400);
                });
                weirdSphereAnalyzed = true;
            }

        }

        private void handlePlanetStory()
        {
            // The visit message fires on the first poll within 4000 units. The analysis needs more
            // than 30 s of accumulated in-range polls.
            if (Vector3.Distance(playerShip.transform.position, planet.transform.position) < 4000f)
            {
                if ( !planetVisited )
                {
                    showMessageThen(TD2MessageId.PLANET_VISITED, () =>
                        {
                            showToastAndGiveCredits("Planet visited", 100);
                        });
                    planetVisited = true;
                }

                timeSpentNearPlanet += STORY_LOGIC_INTERVAL;

                if (!planetAnalyzed &&
                    timeSpentNearPlanet > 30f)
                {
                    showMessageThen(TD2MessageId.PLANET_ANALYZED, () =>
                        {
                            showToastAndGiveCredits("Planet analyzed", 400);
                        });
                    planetAnalyzed = true;
                }
            }

            if (Vector3.Distance(playerShip.transform.position, roadster.position) < 500f)
            {
                timeSpentNearRoadster += STORY_LOGIC_INTERVAL;
            }

            // The roadster check runs whatever the planet distance is. More than 15 s means 11
            // polls within 500 units (16.5 s).
            if (!roadsterAnalyzed &&
                timeSpentNearRoadster > 15f)
            {
                showMessageThen(TD2MessageId.ROADSTER_ANALYZED, () =>
                {
                    showToastAndGiveCredits("Automobile found", 3500);
                });
                roadsterAnalyzed = true;
            }
        }

        private void handlePirateBaseStory()
        {
            if (!pirateBaseFound &&
                playerHasAcquired(pirateBase.gameObject))
            {
                pirateBaseFound = true;
                switchToEndingCutscene();
            }
        }

        private void switchToEndingCutscene()
        {
            // Stopping the loop ends story checks during the cutscene. Message coroutines that
            // have already started keep running on their own.
            StopCoroutine(storyLogicLoopRoutine);
            StartCoroutine(endingCutsceneLoop());
        }

        private IEnumerator endingCutsceneLoop()
        {
            // The starship camera is looked up by object name at cutscene time.
            Camera starshipCamera = GameObject.Find("Starship camera").GetComponent<Camera>();

            // This fade lasts 1.5 s, matching the wait below, so the view is dark before the
            // camera switch.
            CameraFadeToBlack fadeToBlackEffect = starshipCamera.gameObject.AddComponent<CameraFadeToBlack>();
            fadeToBlackEffect.transitionTimeSeconds = 1.5f;

            canvas.enabled = false;

            yield return new WaitForSeconds(1.5f);

            orbitingCamera.GetComponent<Camera>().enabled = true;
            orbitingCamera.GetComponent<AudioListener>().enabled = true;
            orbitingCamera.start();

            // A second fade on the orbiting camera runs in reverse to bring its view in. The same
            // component is later reused to fade out.
            fadeToBlackEffect = orbitingCamera.gameObject.AddComponent<CameraFadeToBlack>();
            fadeToBlackEffect.transitionTimeSeconds = 1f;
            fadeToBlackEffect.isReverse = true;

            starshipCamera.enabled = false;
            starshipCamera.GetComponent<AudioListener>().enabled = false;

            // The ending ships are spawned at the pirate base, which the orbiting camera shows.
            Instantiate(endingScoutsPrefab, pirateBase.transform.position, Quaternion.identity);

            yield return new WaitForSeconds(5f);

            canvas.enabled = true;
            showMessage(TD2MessageId.PIRATE_BASE_FOUND);

            // The HUD is hidden again only once no player message modal or crew message remains.
            while (EntityManagers.Instance.PlayerMessageModal != null || CommsDialog.Instance.IsShown)
            {
                yield return new WaitForEndOfFrame();
            }

            canvas.enabled = false;

            yield return new WaitForSeconds(5f);

            // The reused effect is switched back to a forward fade over 2.5 s, matched by the wait
            // before gameOver.
            fadeToBlackEffect.isReverse = false;
            fadeToBlackEffect.transitionTimeSeconds = 2.5f;
            fadeToBlackEffect.startOver();

            yield return new WaitForSeconds(2.5f);

            gameOver();
        }

        private void gameOver()
        {
            // gameOver can be reached from both doUpdate and the cutscene. The flag makes it run
            // once.
            if (gameIsOver)
            {
                return;
            }
            gameIsOver = true;

            Func<bool, int> toInt = v => v ? 1 : 0;
            int nrPlacesVisited = toInt(planetVisited) + toInt(playerEnteredAsteroidField) + toInt(nebulaVisited);
            int nrSecretsFound = toInt(roadsterAnalyzed) + toInt(weirdSphereAnalyzed) +
                toInt(asteroidAnomalyInvestigated) + toInt(nebulaPodState == NebulaPodStoryState.DELIVERED_TO_STATION) +
                toInt(pirateBaseFound);
            int nrScienceDataCollected = toInt(planetAnalyzed) + toInt(asteroidFieldAnalyzed) + toInt(nebulaAnalyzed);
            // There are 11 flags in all. Example: base found plus 2 places, 1 other secret and 1
            // science item gives 5/11, so floor(0.4545*50)=22 and 50+22=72%. Without the base the
            // maximum is floor(10/11*50)=45%.
            float ratioOfCompletion = (nrPlacesVisited + nrSecretsFound + nrScienceDataCollected) / (float)(3 + 5 + 3);
            int percentOfCompletion = (pirateBaseFound ? 50 : 0) + Mathf.FloorToInt(ratioOfCompletion * 50f);

            string mySceneName = SceneManager.GetActiveScene().name;

            Dictionary<string, string> scoreFields = new Dictionary<string, string> {
                {"Found pirate base", pirateBaseFound ? "Yes" : "No"},
                {"Places visited", $"{nrPlacesVisited} out of {3}"},
                {"Secrets found", $"{nrSecretsFound} out of {5}"},
                {"Science data collected", $"{nrScienceDataCollected} out of {3}"},
                {"Scenario completion", $"{percentOfCompletion}%"}
            };


            // Declared before assignment so the lambda can refer to itself and unsubscribe after
            // the first scene load.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onSceneLoaded = null;
            onSceneLoaded = (scene, mode) =>
            {
                SceneManager.sceneLoaded -= onSceneLoaded;
                // The loaded scene must have root objects carrying GameOverData and GameOverLogic,
                // since First throws when none match.
                scene.GetRootGameObjects().First(obj => obj.GetComponent<GameOverData>() != null)
                .GetComponent<GameOverData>().Fields = scoreFields;
                scene.GetRootGameObjects().First(obj => obj.GetComponent<GameOverLogic>() != null)
                    .GetComponent<GameOverLogic>().GameScene = mySceneName;
            };
            SceneManager.sceneLoaded += onSceneLoaded;
            // The load is additive, so this scene stays loaded under the game-over scene.
            SceneManager.LoadSceneAsync(GameOverSceneName, LoadSceneMode.Additive);
        }

        private static int countIfTrue(params bool[] values)
        {
            return values.Count(v => v);
        }


        /// <summary>
        /// The player counts as inside an area when its Steering reference body is that area's
        /// SphereOfInfluence. The two overloads below route MonoBehaviour and GameObject arguments
        /// here.
        /// </summary>
        private bool playerIsIn(SphereOfInfluence soi)
        {
            return playerShip.GetComponent<Steering>().getReferenceBody() == soi;
        }

        private bool playerIsIn(MonoBehaviour soiBehavior)
        {
            return playerIsIn(soiBehavior.gameObject);
        }

        private bool playerIsIn(GameObject soiObject)
        {
            return playerIsIn(soiObject.GetComponent<SphereOfInfluence>());
        }

        /// <summary>
        /// Detection and acquisition are two separate Sensor queries on the target's RadarTarget.
        /// The story uses detection for a first sighting and acquisition for investigation or
        /// recovery.
        /// </summary>
        private bool playerHasDetected(GameObject target)
        {
            return playerShip.GetComponent<Sensor>().IsTargetDetected(target.GetComponent<RadarTarget>());
        }

        private bool playerHasAcquired(GameObject target)
        {
            return playerShip.GetComponent<Sensor>().IsTargetAcquired(target.GetComponent<RadarTarget>());
        }

        private void giveCredits(int amount)
        {
            playerShip.GetComponent<CreditsHolder>().Credits += amount;
        }

        private void showToastAndGiveCredits(string toastText, int creditsAmount)
        {
            // The credits are added before the toast that announces them.
            giveCredits(creditsAmount);
            ToastMessage.Show(toastText, $"+{creditsAmount} credits");
        }
        private void showMessage(TD2MessageId messageId)
        {
            StartCoroutine(DoShowMessage(messageId));
        }

        /// <summary>
        /// The message waits in one-second steps while a player message modal is open. It then
        /// enqueues every line of the first entry with a matching id, so each id used must have an
        /// entry in commsMessageHolder.
        /// </summary>
        private IEnumerator DoShowMessage(TD2MessageId messageId)
        {
            while (EntityManagers.Instance.PlayerMessageModal != null)
            {
                yield return new WaitForSeconds(1f);
            }

            commsMessageHolder.messages.FirstOrDefault(cm => cm.id == messageId).messages
                .ForEach(CommsDialog.Instance.EnqueueMessage);
        }

        private void showMessageWithDelayThen(TD2MessageId messageId, float delaySeconds, Action thenAction)
        {
            StartCoroutine(doShowMessageWithDelayThen(messageId, delaySeconds, thenAction));
        }

        private void showMessageWithDelay(TD2MessageId messageId, float delaySeconds)
        {
            StartCoroutine(doShowMessageWithDelayThen(messageId, delaySeconds, () => { }));
        }

        private void showMessageThen(TD2MessageId messageId, Action thenAction)
        {
            showMessageWithDelayThen(messageId, 0f, thenAction);
        }

        /// <summary>
        /// After the delay it starts the message, then polls the dialog every 0.5 s and runs the
        /// action once IsShown is false.
        /// </summary>
        private IEnumerator doShowMessageWithDelayThen(TD2MessageId messageId, float delaySeconds, Action thenAction)
        {
            yield return new WaitForSeconds(delaySeconds);
            showMessage(messageId);

            while (CommsDialog.Instance.IsShown)
            {
                yield return new WaitForSeconds(0.5f);
            }

            thenAction();
        }
        #region decorations
        /// <summary>
        /// Both overrides are empty, so tutorial pause and resume do nothing in this scenario.
        /// </summary>
        public override void PauseForTutorial()
        {
        }

        public override void ResumeAfterTutorial()
        {
        }
        #endregion
    }
}
