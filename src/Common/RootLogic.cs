using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipHUD;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

namespace LORVEVEX.Common {
    public class RootLogic : MonoBehaviour {	
		private static readonly List<ModalDialogScript> ModalStack = new List<ModalDialogScript>(); 

		private static DebugLogger log = new DebugLogger("RootLogic");
		private static bool wasMouseMouseSteeringEnabled = false;
		private static Player player;

		[SerializeField] private string currentMissionName = null;
		[SerializeField] [UsedImplicitly] private ControlMapper controlMapper = null;
		
		[UsedImplicitly]
		public void Awake() {
			player = ReInput.players.GetPlayer(0);
		}

		public static string GameOverSceneName => "game over";
		public static Scene GameOverScene => SceneManager.GetSceneByName(GameOverSceneName);
		public static string WelcomeSceneName => "welcome";
		public static string OptionsSceneName => "options";

		public ControlMapper ControlMapper => this.controlMapper; 
		public static bool IsRootActiveScene => SceneManager.GetActiveScene().name == "root";
		public string CurrentMissionName { 
			get => this.currentMissionName;
			set => this.currentMissionName = value;
		}
        public static RootLogic Instance => SceneManager
            .GetSceneByName(RootSceneName)
            .GetRootGameObjects()
            .First(go => go.name == "Root")
            .GetComponent<RootLogic>();

        public static Player Player => player;
        
        public static Vector3 MousePosition => Input.mousePosition;
        
		private void Start() {
#if !UNITY_WEBPLAYER
			Analytics.enabled = false;
			Analytics.deviceStatsEnabled = false;
			Analytics.limitUserTracking = true;
#endif
			if (SceneManager.sceneCount == 1) {
				SceneManager.LoadSceneAsync("welcome", LoadSceneMode.Additive);
				SceneManager.LoadSceneAsync("map", LoadSceneMode.Additive);
			}
        }

        private void Update() {
            if (player.GetButtonDown(ATWI.Action.Cancel) && !this.controlMapper.isOpen) {
                if (IsAnyModalOpen) {
                    CloseTopmostModal();
                } 
                else if (!SceneManager.GetSceneByName(WelcomeSceneName).isLoaded) {
                    var sceneLogic = EntityManagers.Instance != null ? EntityManagers.Instance.SceneLogic : null;
                    if (sceneLogic != null) {
                        sceneLogic.DisableMouseSteering();
                    }
                    SceneManager.LoadSceneAsync(OptionsSceneName, LoadSceneMode.Additive);
                }
            }
        }

        public static void AddModalToStack(ModalDialogScript modal) {
            ModalStack.Add(modal);
            if (ModalStack.Count == 1) {
                wasMouseMouseSteeringEnabled = !Cursor.visible;
                if (EntityManagers.Instance != null && EntityManagers.Instance.SceneLogic != null) {
                    EntityManagers.Instance.SceneLogic.DisableMouseSteering();
                }
            }
        }

        public static void RemoveModalFromStack(ModalDialogScript modal) {
            ModalStack.Remove(modal);
            if (!IsAnyModalOpen && wasMouseMouseSteeringEnabled && EntityManagers.Instance != null && EntityManagers.Instance.SceneLogic != null) {
                EntityManagers.Instance.SceneLogic.EnableMouseSteering();
            }
        }

        public static bool IsAnyModalOpen => ModalStack.Any();

        public static string RootSceneName => "root";
		
        public bool ScenarioSkipTutorial { get; set; } = false;
        public List<SerializableKeyValuePair<string, string>> ScenarioParams { get; set; } = new List<SerializableKeyValuePair<string, string>>();

        public ControlsGlyphMapper ControlsGlyphMapper => GetComponent<ControlsGlyphMapper>();

        private static void CloseTopmostModal() {
            var modal = ModalStack.LastOrDefault();
            if (modal != null && modal.CanBeDismissed()) {
                RemoveModalFromStack(modal);
                modal.DismissModal();
                if (!ModalStack.Any()) {
                    var sceneLogic = EntityManagers.Instance != null ? EntityManagers.Instance.SceneLogic : null;
                    if (sceneLogic != null) {
                        sceneLogic.EnableMouseSteering();
                    }
                }
            }
        }

        public static void PlayButtonClickSound() {
            PlaySound("UI Sounds/Button Click");
        }
        
        public static void PlayEnemiesNearbySound() {
            PlaySound("UI Sounds/Enemies nearby");
        }
        
        private static void PlaySound(string path, float debounceTime = 0.2f) {
            if (Time.time < 1) {
                return;
            }
            InstantOptional<GameObject>.FromNullable(GameObject.Find(path))
                .Select(o => o.GetComponent<AudioSource>())
                .Where(source => !source.isPlaying || source.time > debounceTime)
                .IfPresent(source => source.Play());
        }

        [CanBeNull]
        public string GetScenarioParam(string paramName) {
            return MapHelper.MapGet(paramName, ScenarioParams);
        }

        public void QuitCurrentScenario() {
            PlayButtonClickSound();

            SceneManager.LoadSceneAsync("welcome", LoadSceneMode.Additive);
            var optionsScene = SceneManager.GetSceneByName(OptionsSceneName);
            if (optionsScene.isLoaded) {
                SceneManager.UnloadSceneAsync(OptionsSceneName);
            }
            SceneManager.UnloadSceneAsync(CurrentMissionName);
            if (SceneManager.GetSceneByName("td1 tutorial").isLoaded) {
                SceneManager.UnloadSceneAsync("td1 tutorial");
            }
        }
    }
}
