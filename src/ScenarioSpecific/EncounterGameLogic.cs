/*
 * Runs an encounter scene that stays hidden until BeginEncounter shows its camera and canvas and
 * starts polling for the end. Foreign ships are registered as they appear. Every three seconds the
 * poll checks whether all of them are destroyed or far enough from the player ship. EndEncounter
 * writes each ship's state back to its galaxy token data, destroys the scene objects, disables
 * this scene and hands control back to the galaxy scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.GalaxyView;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LORVEVEX.ScenarioSpecific
{
    public class EncounterGameLogic : BaseGameSceneLogic
    {
        [SerializeField] private StarshipCameraControl starshipCameraControl;
        [SerializeField] private Canvas canvas;
        [SerializeField] private List<ForeignObject> foreignObjects = new List<ForeignObject>();

        /// <summary>
        /// A foreign object counts as withdrawn at or beyond this distance from the player ship.
        /// </summary>
        private const float WITHDRAW_DISTANCE = 5000f;

        private void Start()
        {
            SetSceneActive(false);
        }

        // ReSharper disable once UnusedMember.Global
        public void BeginEncounter()
        {
            SetSceneActive(true);
            StartCoroutine(EvaluateEndCondition());
        }

        public void RegisterForeignObject(Transform obj, ShipToken token, int shipDataIndex)
        {
            foreignObjects.Add(new ForeignObject(obj, token, shipDataIndex));
        }
        
        // ReSharper disable once UnusedMember.Global
        public void EndEncounter()
        {
            SetSceneActive(false);

            foreach (ForeignObject foreignObject in foreignObjects)
            {
                // State is copied into the token's ship data before the object is destroyed, so
                // the galaxy keeps what happened in the encounter.
                foreignObject.Update();
                Destroy(foreignObject.Obj.gameObject);
            }
            foreignObjects.Clear();

            SceneHelper.DisableScene(gameObject.scene);
            var galaxy = SceneManager.GetSceneByName("galaxy");
            SceneHelper.EnableScene(galaxy);
            SceneManager.SetActiveScene(galaxy);
            // First throws if no root object of the galaxy scene carries a GalaxyLogic.
            galaxy.GetRootGameObjects()
                .Select(o => o.GetComponent<GalaxyLogic>())
                .Where(o => o != null)
                .First()
                .OnEncounterEnd();
        }
        
        private void SetSceneActive(bool active)
        {
            starshipCameraControl.gameObject.SetActive(active);
            canvas.enabled = active;
        }

        private IEnumerator EvaluateEndCondition()
        {
            // The wait runs before the first check, so an encounter lasts at least three seconds.
            // With no registered objects it ends right after that first wait.
            do
            {
                yield return new WaitForSeconds(3f);
            } while (foreignObjects.Any() && !foreignObjects.All(IsWithdrawnOrDestroyed));

            EndEncounter();
        }

        private bool IsWithdrawnOrDestroyed(ForeignObject obj)
        {
            if (obj.SpaceShip.Damage.IsDestroyed)
            {
                return true;
            }

            if (obj.Obj.DistanceTo(Utility.EntityManagers.Instance.PlayerShip) >= WITHDRAW_DISTANCE)
            {
                return true;
            }

            return false;
        }
    }
}
