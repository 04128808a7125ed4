/*
 * Runs the sandbox scenario, in which the player equips their own fleet and then an opponent's
 * fleet before fighting it. Start opens a ship-modification dialog aimed at the player's vendor
 * and equipment. The Next and Previous handlers move the dialog between the player's vendor and
 * the opponent's vendor and flagship. The opponentFlagShip field and the dialog's FlagShipOverride
 * hand the opponent flagship back and forth between these handlers. StartCombatAction then gives
 * each fleet its side, AI and pilot skill, and places the opponent fleet ahead of the player.
 */
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.GalaxyView;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UI.Components;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Scenes;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.ScenarioSpecific
{
    public class SandboxGameLogic : BaseGameSceneLogic
    {
        [SerializeField] EquipmentVendor playerVendor;
        [SerializeField] EquipmentVendor opponentVendor;
        [SerializeField] SpaceShip opponentFlagShip;
        [SerializeField] Transform shipModDialogPrefab;
        [SerializeField] ShipModDialog shipModDialog;
        [SerializeField] Transform savedAlliedShipsContainer;
        [SerializeField] Transform savedOpponentShipsContainer;
        [SerializeField] Transform savedOpponentFlagShip;
        /// <summary>
        /// Whatever is set here is overwritten in Start with the scene's root transforms.
        /// </summary>
        [SerializeField] Transform[] whitelistedItems;
        /// <summary>
        /// Holds at most one cloned scene: SaveConfiguration replaces it and LoadConfiguration
        /// reads index 0.
        /// </summary>
        [SerializeField] Scene[] saveScene;

        private const string INITIAL_TITLE_TEXT = "Assemble your fleet";

        public SpaceShip OpponentFlagShip
        {
            get { return opponentFlagShip; }
            set { opponentFlagShip = value; }
        }

        /// <summary>
        /// Looks up ShipModDialogSandboxData on every access, so shipModDialog must already be set
        /// by OpenShipModDialog.
        /// </summary>
        private Text ScenarioTitleTextInSMD
        {
            get { return shipModDialog.GetComponent<ShipModDialogSandboxData>().ScenarioTitleText; }
        }

        private RadioButton FleetTabRadioButton
        {
            get { return shipModDialog.GetComponent<ShipModDialogSandboxData>().FleetTabRadioButton; }
        }

        IEnumerator Start()
        {
            // Collects every root object of the active scene except those named "PlayerShip" and
            // "OpponentShip".
            whitelistedItems = SceneManager
                .GetActiveScene()
                .GetRootGameObjects()
                .Select(go => go.transform)
                .Where(t => t.name != "PlayerShip" && t.name != "OpponentShip")
                .ToArray();
            // The dialog is only opened after the first frame has finished rendering.
            yield return new WaitForEndOfFrame();
            OpenShipModDialog();
            // OpenShipModDialog turned mouse steering off, so this flag lets the dialog turn it
            // back on.
            shipModDialog.ShouldRestoreMouseSteering = true;
            ScenarioTitleTextInSMD.text = INITIAL_TITLE_TEXT;
            shipModDialog.VendorOverride = playerVendor;

            RootLogic.Instance.CurrentMissionName = "sandbox";

            // These waits end the coroutine once a player ship exists and its Steering reports a
            // vendor in range; nothing runs after them.
            while (!EntityManagers.Instance.PlayerShipPresent)
            {
                yield return new WaitForEndOfFrame();
            }

            while (EntityManagers.Instance.PlayerShip.GetComponent<Steering>().VendorInRange == null)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        public void QuitAction()
        {
            RootLogic.Instance.QuitCurrentScenario();
        }

        public void NextVendorAction()
        {
            // Hides the player's vendor and points the dialog at the opponent's vendor, flagship
            // and equipment grids, so later edits apply to the opponent.
            playerVendor.gameObject.SetActive(false);
            opponentVendor.gameObject.SetActive(true);
            shipModDialog.VendorOverride = opponentVendor;
            shipModDialog.FlagShipOverride = opponentFlagShip;
            shipModDialog.EquipmentGrids = opponentFlagShip.GetComponent<EquipmentGrids>();
            ScenarioTitleTextInSMD.text = "Assemble your opponent's fleet";
            FleetTabRadioButton.Select();
        }

        public void PreviousVendorAction()
        {
            opponentVendor.gameObject.SetActive(false);
            playerVendor.gameObject.SetActive(true);
            shipModDialog.VendorOverride = playerVendor;
            // Keeps whatever flagship the dialog ended up with on the opponent page before the
            // override is cleared, so that choice survives the switch back.
            opponentFlagShip = shipModDialog.FlagShipOverride;
            shipModDialog.FlagShipOverride = null;
            shipModDialog.EquipmentGrids = EntityManagers.Instance.PlayerShip.GetComponent<EquipmentGrids>();
            ScenarioTitleTextInSMD.text = INITIAL_TITLE_TEXT;
            FleetTabRadioButton.Select();
        }

        public void StartCombatAction()
        {
            ScenarioTitleTextInSMD.text = "";
            // Covers starting combat without first returning to the player page, when the field
            // may still be empty.
            if (opponentFlagShip == null)
            {
                opponentFlagShip = shipModDialog.FlagShipOverride;
            }

            var player = EntityManagers.Instance.PlayerShip;

            // Every ship whose FlagShip is the player's SpaceShip joins the player's side.
            foreach (var s in EntityManagers.Instance.spaceShips.All().Where(s =>
                s.FlagShip == player.GetComponent<SpaceShip>()))
            {
                SetShipSide(s, Race.PLAYER);
            }

            // The player's own ship stops taking map-screen orders and its ShipAI is switched off.
            player.GetComponent<ShipAI>().CanTakeOrdersFromMapScreen = false;
            player.GetComponent<ShipAI>().enabled = false;

            // Example: a player facing +Z at the origin gives a spawn centre of (0, 0, 2000).
            var spawnLoc = player.transform.position + player.transform.forward * 2000f;

            // The opponent flagship is appended explicitly to its fleet, so it is repositioned and
            // given a side as well.
            foreach (var s in EntityManagers.Instance.spaceShips.All().Where(s =>
                s.FlagShip == opponentFlagShip).Concat(new SpaceShip[] {opponentFlagShip}))
            {
                SetShipSide(s, Race.PIRATES);
                // Each opponent ship is placed at a random offset around the spawn centre and then
                // turned to face the player.
                s.transform.position = spawnLoc + MoreRandom.InsideUnitSphere(0.2f, 1f) * 1000f;
                s.transform.LookAt(player.transform.position);
            }


            opponentVendor.gameObject.SetActive(false);

            shipModDialog.DismissModal();
        }

        /// <summary>
        /// Ships not controlled by the player get an AI if they have none: StarshipAI for
        /// starships, ShipAI otherwise. A player-controlled ship loses both AI types. Every ShipAI
        /// in the hierarchy is then made hostile only to the other side and given a random
        /// aggressiveness and a skill based on difficulty. Unity's Destroy takes effect after the
        /// current frame, so the loop below can still find and configure components removed here.
        /// </summary>
        private void SetShipSide(SpaceShip ship, Race side)
        {
            Race otherSide = side == Race.PLAYER ? Race.PIRATES : Race.PLAYER;

            if (ship.GetComponent<Controllers.PlayerShip>() == null)
            {
                if (ship.GetComponent<ShipAI>() == null)
                {
                    if (ship.Steering.isStarship)
                    {
                        ship.gameObject.AddComponent<StarshipAI>();
                    }
                    else
                    {
                        ship.gameObject.AddComponent<ShipAI>();
                    }
                }
            }
            else
            {
                if (ship.GetComponent<StarshipAI>() != null)
                {
                    Destroy(ship.GetComponent<StarshipAI>());
                }

                if (ship.GetComponent<ShipAI>() != null)
                {
                    Destroy(ship.GetComponent<ShipAI>());
                }
            }


            foreach (var i in ship.GetComponentsInChildren<ShipAI>())
            {
                i.HostileRaces.Clear();
                i.HostileRaces.Add(otherSide);
                i.Aggressiveness01 = Random.value;
                i.PilotSkill01 = GetPilotSkillFor(side);
            }

            ship.RadarTarget.race = side;

            // Known-object entries that share this ship's radar target also take the new race and
            // player ownership.
            EntityManagers.Instance.KnownObjectEntityManager.All().Where(ko => ko.RadarTarget == ship.RadarTarget).ForEach(ko =>
            {
                ko.Race = side;
                ko.IsOwnedByPlayer = (side == Race.PLAYER);
            });
        }

        /// <summary>
        /// Example: with a roll of 0.3, EASY gives the player 0.8 and the pirates 0.1. HARD swaps
        /// these values, and any other difficulty returns the roll unchanged.
        /// </summary>
        private static float GetPilotSkillFor(Race race)
        {
            var rand = Random.value;

            float newPilotSkill;
            switch (MelvoVexSettings.Difficulty)
            {
                case Menu.LORVEVEXDifficulty.EASY:
                    newPilotSkill = race == Race.PLAYER
                        ? Mathf.Clamp01(rand + 0.5f)
                        : Mathf.Clamp(rand, 0f, 0.1f);
                    break;
                case Menu.LORVEVEXDifficulty.HARD:
                    newPilotSkill = race == Race.PLAYER
                        ? Mathf.Clamp(rand, 0f, 0.1f)
                        : Mathf.Clamp01(rand + 0.5f);
                    break;
                default:
                    newPilotSkill = rand;
                    break;
            }

            return newPilotSkill;
        }

        /// <summary>
        /// Unloads the previous clone before cloning the active scene, so that only one saved copy
        /// exists.
        /// </summary>
        private void SaveConfiguration()
        {
            if (saveScene.Any())
            {
                SceneManager.UnloadSceneAsync(saveScene[0]);
            }

            saveScene = new[] {SceneCloner.Clone(SceneManager.GetActiveScene())};
        }

        /// <summary>
        /// Needs a clone from SaveConfiguration. It activates and enables that clone, then unloads
        /// the scene named "sandbox".
        /// </summary>
        private void LoadConfiguration()
        {
            SceneManager.SetActiveScene(saveScene[0]);
            SceneHelper.EnableScene(saveScene[0]);

            SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("sandbox"));
        }

        /// <summary>
        /// Creates the dialog under the shared canvas, points it at the player ship's equipment
        /// grids and turns mouse steering off.
        /// </summary>
        private void OpenShipModDialog()
        {
            Canvas canvas = EntityManagers.Instance.Canvas;
            Transform gameObject = Instantiate(shipModDialogPrefab, canvas.transform);
            shipModDialog = gameObject.GetComponent<ShipModDialog>();
            shipModDialog.GetComponent<ShipModDialog>().EquipmentGrids = EntityManagers.Instance.PlayerShip
                .GetComponent<EquipmentGrids>();
            EntityManagers.Instance.SceneLogic.DisableMouseSteering();
        }

        protected override void doUpdate()
        {
            base.doUpdate();

            // Pressing 0 logs each ship in the player's fleet to the console as JSON.
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                FleetTabLogic
                    .FindAllFleetShips(EntityManagers.Instance.PlayerShip.GetComponent<SpaceShip>())
                    .Select(ShipData.FromSpaceShip)
                    .Select(JsonUtility.ToJson)
                    .ForEach(Debug.Log);
            }
        }
    }
}
