/*
 * Handles the per-frame work of a game scene on top of the base scene loop. While mouse steering
 * is on, each frame moves a canvas cursor to the root mouse position and hides the system cursor.
 * A toggle action switches steering, but only while a player ship exists, and the toast queue is
 * drained every frame. EnableMouseSteering and DisableMouseSteering share the cursor instance and
 * the flag. RestartScenario unloads the options and mission scenes, then loads the mission's
 * loading scene once the mission unload completes.
 */
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LORVEVEX.Common {
    public abstract class BaseGameSceneLogic : BaseSceneLogic {
        public Sprite MapBackgroundSprite => mapBackgroundSprite;
        public Vector2 MapBackgroundSize => mapBackgroundSize;
        
        [SerializeField] private Sprite mapBackgroundSprite;
        [SerializeField] private Vector2 mapBackgroundSize;
        
        private Transform mouseCursorOnCanvas;
        private bool mouseSteeringEnabled;
        public bool MouseSteeringEnabled => mouseSteeringEnabled;
        private bool isPausedForTutorial;
        public bool IsPausedForTutorial => isPausedForTutorial;
        
        protected override void doUpdate() {
            if (mouseSteeringEnabled) {
                // The cursor is hidden again every frame, so anything else that shows it is
                // overridden while steering is on.
                mouseCursorOnCanvas.transform.position = RootLogic.MousePosition;
                Cursor.visible = false;
            }

            if (RootLogic.Player.GetButtonDown(ATWI.Action.ToggleMouseLook) && EntityManagers.Instance.PlayerShipPresent) {
                if (mouseSteeringEnabled) {
                    DisableMouseSteering();
                    SystemMessageContainer.NewMessage("Mouse steering off");
                } else {
                    EnableMouseSteering();
                    SystemMessageContainer.NewMessage("Mouse steering on");
                }
            }

            ToastMessage.ProcessQueue();
        }

        public void EnableMouseSteering() {
            if (mouseCursorOnCanvas == null) {
                // Unity's overloaded == treats a destroyed object as null, so enabling again after
                // a disable creates a fresh cursor.
                mouseCursorOnCanvas = Instantiate(GuiConfiguration.instance.MouseCursorPrefab, EntityManagers.Instance.Canvas.transform);
            }
            mouseSteeringEnabled = true;
        }
        
        public void DisableMouseSteering() {
            // Restores the system cursor that doUpdate hid each frame.
            Cursor.visible = true;
            if (mouseCursorOnCanvas != null) {
                Destroy(mouseCursorOnCanvas.gameObject);
            }
            mouseSteeringEnabled = false;
        }

        public virtual void PauseForTutorial() {
            isPausedForTutorial = true;
        }
        
        public virtual void ResumeAfterTutorial() {
            isPausedForTutorial = false;
        }

        public virtual void RestartScenario() {
            RootLogic.PlayButtonClickSound();
            SceneManager.UnloadSceneAsync(RootLogic.OptionsSceneName);
            // The loading scene is requested only in the completion callback, so it starts after
            // the old mission objects are gone; the options unload is not awaited.
            SceneManager.UnloadSceneAsync(RootLogic.Instance.CurrentMissionName, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects).completed += _op => {
                SceneManager.LoadSceneAsync(RootLogic.Instance.CurrentMissionName + " loading", LoadSceneMode.Additive);
            };
        }
    }
}
