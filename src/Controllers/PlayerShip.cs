/*
 * Turns Rewired player input into commands for this ship's Steering, guns, targeting and turrets,
 * and keeps a throttle meter on the HUD. OnEnable starts a coroutine that waits for
 * EntityManagers, registers the ship and then starts doInitilize, which waits for the GUI prefabs
 * and for the active scene to leave the root scene before setting isInitialized. Update reads
 * button presses and redraws the throttle meter, while FixedUpdate applies steering axes and
 * throttle. Both do nothing until isInitialized is set, or while shouldIgnoreInput, which Update
 * recomputes at its start, is true. FixedUpdate writes the starshipThrottle field and Update draws
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.Map;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using LORVEVEX.WarpStates;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityExtensions;

namespace LORVEVEX.Controllers {
    /// <summary>
    /// Unity adds a Steering component when this one is added, so the
    /// GetComponent&lt;Steering&gt;() calls in Start and doInitilize find one.
    /// </summary>
    [RequireComponent(typeof(Steering))]
    public class PlayerShip : MonoBehaviour {
        /// <summary>
        /// The SpaceShip component cached in Awake, before any Start or coroutine runs.
        /// </summary>
        public SpaceShip Components {
            get {
                return components;
            }
        }

        /// <summary>
        /// Recomputed at the start of every Update; FixedUpdate reuses the value from the most
        /// recent Update.
        /// </summary>
        public bool ShouldIgnoreInput {
            get {
                return shouldIgnoreInput;
            }
        }


        /// <summary>
        /// Created by doInitilize and destroyed in OnDestroy, which OnDisable also calls, so each
        /// enable builds a fresh meter.
        /// </summary>
        private Transform throttleMeter;
        /// <summary>
        /// Cursor position recorded when mouse steering first waits for movement; reset to Empty
        /// once the cursor has moved 2 units or more.
        /// </summary>
        private Optional<Vector3> mouseSteeringStartingPosition =
            Optional<Vector3>.Empty;

        private GameObject consoleContainer;
        /// <summary>
        /// Forward throttle passed to goForward every fixed step. The fighter throttle axis writes
        /// it too, and its sign picks the meter sprite and fill side.
        /// </summary>
        private float starshipThrottle = 0;
        private bool isInitialized = false;

        Steering steering;
        SpaceShip components;
        GuiConfiguration guiConfig;
        /// <summary>
        /// Axis readings taken in Start, so an axis resting away from zero counts as no input until
        /// it moves from that reading.
        /// </summary>
        float initialStarshipThrottleSetting;
        float initialFighterThrottleSetting;
        /// <summary>
        /// True when the last throttle change came from the starship axis, false when it came from
        /// the fighter axis.
        /// </summary>
        bool usesStarshipThrottle = false;
        /// <summary>
        /// Starts at float.MinValue so the first starship throttle value always differs from it by
        /// more than 0.01.
        /// </summary>
        float previousStarshipThrottle = float.MinValue;
        /// <summary>
        /// Stays false after mouse steering is enabled until the cursor moves, so no steering is
        /// applied before that.
        /// </summary>
        bool mouseMovedSinceMouseSteeringEnabled;
        Rewired.Player player;
        bool shouldIgnoreInput;

        public void Awake() {
            components = GetComponent<SpaceShip>();
        }

        /// <summary>
        /// Registration is done in a coroutine because EntityManagers.Instance may not exist yet
        /// when the ship is enabled.
        /// </summary>
        void OnEnable() {
            StartCoroutine(doOnEnable());
        }

        IEnumerator doOnEnable() {
            while (EntityManagers.Instance == null) {
                yield return new WaitForEndOfFrame();
            }
            EntityManagers.Instance.PlayerShipEm.Register(this);
            // Initialization starts only after the ship is registered.
            StartCoroutine(doInitilize());
        }

        void OnDisable() {
            if (EntityManagers.Instance != null) {
                EntityManagers.Instance.PlayerShipEm.Unregister(this);
            }
            // Calls OnDestroy directly so the throttle meter is removed on disable as well as on
            // destruction.
            OnDestroy();
        }

        /// <summary>
        /// Enables the keyboard map category that matches the ship type and disables the other one.
        /// </summary>
        void Start() {
            player = RootLogic.Player;
            if (!GetComponent<Steering>().isStarship) {
                player.controllers.maps.SetMapsEnabled(false,
                    ControllerType.Keyboard, ATWI.Category.Starship);
                player.controllers.maps.SetMapsEnabled(true,
                    ControllerType.Keyboard, ATWI.Category.Fighter);

                // Fighters start with mouse steering, unless a modal is open at that moment.
                if (!RootLogic.IsAnyModalOpen) {
                    EntityManagers.Instance.SceneLogic.EnableMouseSteering();
                }
            } else {
                player.controllers.maps.SetMapsEnabled(true,
                    ControllerType.Keyboard, ATWI.Category.Starship);
                player.controllers.maps.SetMapsEnabled(false,
                    ControllerType.Keyboard, ATWI.Category.Fighter);
            }
            // Stores the resting throttle axes that GetFighterThrottleValue and
            // GetStarshipThrottleValue compare against.
            initialFighterThrottleSetting = player.GetAxis(ATWI.Action.Throttle);
            initialStarshipThrottleSetting = player.GetAxis(ATWI.Action.StarshipThrottle);
        }

        IEnumerator doInitilize() {
            steering = GetComponent<Steering>();
            guiConfig = GuiConfiguration.instance;
            // Polled once per frame until the GUI configuration has its throttle meter prefab.
            while (guiConfig.ThrottleMeterPrefab == null) {
                yield return new WaitForEndOfFrame();
            }
            consoleContainer = EntityManagers.Instance.ConsoleContainer;
            throttleMeter = Instantiate(guiConfig.ThrottleMeterPrefab);
            throttleMeter.GetComponent<Widget>()
                .addSelfToLayout();

            // While the root scene is active, the missile widget is not created and isInitialized
            // stays false, so all input is ignored.
            while (SceneManager.GetActiveScene().name == RootLogic.RootSceneName) {
                yield return new WaitForEndOfFrame();
            }
            Instantiate(guiConfig.MissileWidgetPrefab);
            isInitialized = true;
        }

        /// <summary>
        /// The null check covers a call before doInitilize has made the meter, and a second call
        /// after OnDisable already destroyed it.
        /// </summary>
        void OnDestroy() {
            if (throttleMeter != null) {
                Destroy(throttleMeter.gameObject);
            }
        }

        /// <summary>
        /// Flattens the turrets of every gun in MyGuns. The query runs again on each access.
        /// </summary>
        private IEnumerable<TurretAI> AllTurrets {
            get {
                return steering.MyGuns.SelectMany(g => g.AllTurrets);
            }
        }

        /// <summary>
        /// Sums 0.1 for each acquired pirate within 2000 units that is not reported destroyed.
        /// Returns 0 if there is none; otherwise it adds 0.1 for each HP threshold crossed and 0.1
        /// per attacker. Example: 3 pirates gives 0.3, HP at 0.4 adds 0.2, and 2 attackers add 0.2,
        /// for 0.7. 8 pirates with the same damage would clamp to 1.
        /// </summary>
        public float CalculateBattleIntensity() {
            float ret = 0;
            var sensor = GetComponent<Sensor>();
            if (sensor != null) {
                ret += 0.1f * sensor.KnownObjects.Count(ko =>
                    ko.Race == Race.PIRATES &&
                    !ko.CommsNetworkSaysItsDestroyed &&
                    ko.CurrentStatus == DetectionStatus.Acquired &&
                    transform.DistanceTo(ko.EffectivePosition) < 2000);
            }
            // With no nearby pirates the result is 0 whatever the ship's damage or attackers.
            if (ret.isNearZero()) {
                return 0;
            }

            var damage = GetComponent<Damage>();
            if (damage != null) {
                if (damage.RelativeHpLeft < 1) {
                    ret += 0.1f;
                }
                if (damage.RelativeHpLeft < 0.5) {
                    ret += 0.1f;
                }
                if (damage.RelativeHpLeft < 0.2) {
                    ret += 0.1f;
                }
                if (damage.Attackers.Any()) {
                    ret += 0.1f * damage.Attackers.Count();
                }
            }
            return Mathf.Clamp01(ret);
        }

        void Update() {
            // Input is ignored while the console or any modal is open, while the map is shown, or
            // once the ship's RadarTarget is destroyed.
            shouldIgnoreInput = (consoleContainer != null &&
                consoleContainer.activeInHierarchy)
                    || RootLogic.IsAnyModalOpen ||
                MapLogic.IsMapEnabled()
                    || components.RadarTarget.IsDestroyed;
            if (!isInitialized || shouldIgnoreInput) {
                return;
            }

            // If player was previously using mouse, but now starts using keyboard, switch to
            // regular steering.
            if (EntityManagers.Instance.SceneLogic.MouseSteeringEnabled &&
                    (player.controllers.GetLastActiveController()?.type == ControllerType.Keyboard ||
                        player.controllers.GetLastActiveController()?.type == ControllerType.Custom) &&
                    (player.GetAxis(ATWI.Action.Pitch).isNotNearZero() ||
                        player.GetAxis(ATWI.Action.Yaw).isNotNearZero())) {
                EntityManagers.Instance.SceneLogic.DisableMouseSteering();
                Cursor.visible = false;
            }

            // The else-if chain acts on at most one targeting action per frame, taking the first
            // in this order.
            if (Components.Targeting != null) {
                if (player.GetButtonDown(ATWI.Action.NextTarget)) {
                    Components.Targeting.NextTarget();
                } else if (player.GetButtonDown(ATWI.Action.NextAttacker)) {
                    Components.Targeting.NextAttackerTarget();
                } else if (player.GetButtonDown(ATWI.Action.NextTargetInCrosshairs)) {
                    Components.Targeting.NextCrosshairsTarget();
                } else if (player.GetButtonDown(ATWI.Action.NextSubsystem)) {
                    Components.Targeting.NextSubsystem();
                }
            }

            // Roll and orbit toggling only work when the ship can move and its warp state is
            // WarpStateStandby.
            if (!steering.isStationary && steering.warpState is WarpStateStandby) {
                steering.rollRight(
                    player.GetAxis(ATWI.Action.Roll));
                if (player.GetButtonDown(ATWI.Action.ToggleOrbit)) {
                    steering.ToggleOrbit();
                }
            }

            if (player.GetButtonDown(ATWI.Action.FireGuns)) {
                // Returning here ends the whole Update for this frame, so the input handling below
                // it is skipped while the ship mod dialog is open.
                if (shipModDialogOnCanvas() != null) {
                    return;
                }
                steering.MyGuns.IfPresent(g => g.Fire());
            }
            if (player.GetButtonDown(ATWI.Action.LaunchMissile)) {
                steering.MyGuns.IfPresent(g => g.LaunchMissile());
            }
            if (player.GetButtonUp(ATWI.Action.FireGuns)) {
                steering.MyGuns.IfPresent(g => g.CeaseFire());
            }
            if (player.GetButtonUp(ATWI.Action.LaunchMissile)) {
                steering.MyGuns.IfPresent(g => g.StopLaunchingMissile());
            }
            // Picks between two damage paths depending on whether GetYoungestComponentInParents
            // finds a Damage. Both use an amount of 1000.
            if (player.GetButtonDown(ATWI.Action.SelfDestruct)) {
                if (transform.GetYoungestComponentInParents<Damage>() != null) {
                    GetComponent<Damage>().dealDamageStraightToHp(1000);
                } else {
                    GetComponent<Damage>().DealDamage(
                        new DamageContext(1000, 0, Vector3.zero,
                            Vector3.zero, gameObject, GetComponent<RadarTarget>(), DamageType.SHIELDS_THEN_HULL, Vector3.zero, false));
                }

            }
            if (player.GetButtonDown(ATWI.Action.ToggleMusic)) {
                // Toggles every MusicPlayer in the scene and posts one message for each.
                FindObjectsOfType<MusicPlayer>()
                    .ToList()
                    .ForEach(p => {
                        p.ToggleEnabled();
                        SystemMessageContainer.NewMessage(
                            "Music " + (p.isEnabled ? "on" : "off")
                        );
                    });
            }

            if (player.GetButtonDown(ATWI.Action.NextMissile)) {
                steering.MyGuns.
                    IfPresent(g => g.SelectNextMissile())
                    .OrElseDo(() => {
                        SystemMessageContainer.NewMessage("No missile bay");
                    });
            }


            // Example: starshipThrottle -0.4 gives fillAmount 0.4 with sprite 1 and fill origin 1.
            // A throttle of 0.4 gives sprite 0 and fill origin 0.
            if (throttleMeter != null) {
                var fillBit = throttleMeter.Find("Fill").GetComponent<UnityEngine.UI.Image>();
                fillBit.fillAmount = Mathf.Abs(starshipThrottle);
                fillBit.sprite = starshipThrottle >= 0 ?
                    guiConfig.ThrottleMeterSprites[0] :
                    guiConfig.ThrottleMeterSprites[1];
                fillBit.fillOrigin = starshipThrottle >= 0 ? 0 : 1;
            }

            // If several time-scale buttons are pressed in the same frame, the last check wins, so
            // TimeScaleSlow overrides the other two.
            if (player.GetButtonDown(ATWI.Action.TimeScale1)) {
                Time.timeScale = 1;
            }
            if (player.GetButtonDown(ATWI.Action.TimeScale0)) {
                Time.timeScale = 0;
            }
            if (player.GetButtonDown(ATWI.Action.TimeScaleSlow)) {
                Time.timeScale = 0.05f;
            }
            if (player.GetButtonDown(ATWI.Action.ShipDialog)) {
                OpenShipModDialog();
            }
            if (player.GetButtonDown(ATWI.Action.WarpToTarget)) {
                steering.toggleWarpToTarget();
            }
            // Tactical warp is a hold action: it is requested on press and cancelled on release.
            if (player.GetButtonDown(ATWI.Action.TacticalWarp)) {
                steering.RequestTacticalWarp();
            } else if (player.GetButtonUp(ATWI.Action.TacticalWarp)) {
                steering.CancelTacticalWarp();
            }
            if (player.GetButtonDown(ATWI.Action.GunFiringMode)) {
                steering.MyGuns.IfPresent(g => g.ToggleSequencer());
            }
            // GetButton is true on every frame the button is held, so a decoy launch is attempted
            // each frame. Releasing the button resets the message debounce.
            if (player.GetButton(ATWI.Action.Decoys)) {
                steering.LaunchDecoyIfPossible();
            }
            if (player.GetButtonUp(ATWI.Action.Decoys)) {
                steering.ResetDecoysMessageDebounceTime();
            }
            if (player.GetButtonDown(ATWI.Action.AllTurretsAttackMyTarget)) {
                ToggleModeOverrideOnAllTurrets(TurretMode.AttackMyTarget);
            }
            if (player.GetButtonDown(ATWI.Action.AllTurretsDefendShip)) {
                ToggleModeOverrideOnAllTurrets(TurretMode.DefendShip);
            }
            if (player.GetButtonDown(ATWI.Action.AllTurretsManualFire)) {
                ToggleModeOverrideOnAllTurrets(TurretMode.ManualTrigger);
            }
            // Runs last, after all other input has been handled.
            StopAIControlOnPlayerInput();
        }


        void FixedUpdate() {
            if (!isInitialized || shouldIgnoreInput) {
                return;
            }
            if (!steering.isStationary && steering.warpState is WarpStateStandby) {
                // Starships steer only from the starship axes. Fighters use mouse look when it is
                // on, otherwise the fighter analog axes.
                if (ShouldSteerLikeStarship()) {
                    steering.pitchUp(player.GetAxis(ATWI.Action.StarshipPitch), false);
                    steering.turnRight(player.GetAxis(ATWI.Action.StarshipYaw), false);
                } else {
                    if (EntityManagers.Instance.SceneLogic.MouseSteeringEnabled) {
                        UseMouseLook();
                    } else {
                        steering.pitchDown(FighterAnalogPitch(), false);
                        steering.turnRight(FighterAnalogYaw(), false);
                        // Resetting the flag means mouse steering must see fresh cursor movement
                        // each time it is re-enabled.
                        mouseMovedSinceMouseSteeringEnabled = false;
                    }
                }

                // These locals hide the field, so the field is written through
                // this.starshipThrottle.
                var starshipThrottle = GetStarshipThrottleValue();
                var fighterThrottle = GetFighterThrottleValue();
                if (starshipThrottle.isNotNearZero()) {
                    if (player.IsCurrentInputSource(ATWI.Action.StarshipThrottle,
                            Rewired.ControllerType.Mouse)) {
                        // Mouse input adds 0.1 per step for each unit of axis. Example: 0.95 plus
                        // an axis of 1 becomes 1.05, which is clamped to 1.
                        this.starshipThrottle = Mathf.Clamp(this.starshipThrottle + starshipThrottle * 0.1f, -1, 1);
                    } else {
                        // Other devices set the throttle directly to the axis position.
                        this.starshipThrottle = starshipThrottle;
                    }
                    usesStarshipThrottle = true;
                }
                // For fighters, a moved fighter throttle overrides the starship throttle from the
                // same step. Starships ignore the fighter axis.
                if (!ShouldSteerLikeStarship() && fighterThrottle.isNotNearZero()) {
                    this.starshipThrottle = fighterThrottle;
                    usesStarshipThrottle = false;
                }
                if (usesStarshipThrottle &&
                        Math.Abs(this.starshipThrottle - previousStarshipThrottle) > 0.01f) {
                    previousStarshipThrottle = this.starshipThrottle;
                }
                steering.goForward(this.starshipThrottle);
                steering.afterburn(GetFighterAfterburnValue());
            }
        }

        /// <summary>
        /// Non-negative values pass through; negative values are mapped by (x+1)/2. Example: -1
        /// gives 0, -0.5 gives 0.25, 0.5 gives 0.5.
        /// </summary>
        float GetFighterAfterburnValue() {
            var afterburnAxisValue = player.GetAxis(ATWI.Action.Afterburner);
            if (afterburnAxisValue >= 0) {
                return afterburnAxisValue;
            }
            return (afterburnAxisValue + 1) / 2; // From [-1,1] to [0,1]
        }

        /// <summary>
        /// The cursor must move at least 2 units from its first recorded position. The step that
        /// detects this movement still returns without steering.
        /// </summary>
        void UseMouseLook() {
            if (!mouseMovedSinceMouseSteeringEnabled) {
                if (!mouseSteeringStartingPosition.HasValue) {
                    mouseSteeringStartingPosition = Optional<Vector3>.Of(RootLogic.MousePosition);
                }
                if (Vector3.Distance(mouseSteeringStartingPosition.Value,
                        RootLogic.MousePosition) < 2.0f) {
                    return;
                }
                mouseSteeringStartingPosition = Optional<Vector3>.Empty;
                mouseMovedSinceMouseSteeringEnabled = true;
                return;
            }
            steering.MouseLook();
        }

        /// <summary>
        /// Builds a new array on each call.
        /// </summary>
        int[] ActionsThatStopAI() {
            return new int[] {
                ATWI.Action.FireGuns,
                ATWI.Action.LaunchMissile,
                ATWI.Action.Decoys,
                ATWI.Action.Afterburner,
                ATWI.Action.Pitch,
                ATWI.Action.Yaw,
                ATWI.Action.Roll,
                ATWI.Action.WarpToTarget,
                ATWI.Action.TacticalWarp,
                ATWI.Action.ToggleOrbit
            };
        }

        private void StopAIControlOnPlayerInput() {
            var ai = GetComponent<ShipAI>();
            // ClearOrders runs when any of these actions has a button-down this frame, including
            // the axis actions Pitch, Yaw and Roll.
            if (ai != null && ActionsThatStopAI().Any(a => player.GetButtonDown(a))) {
                ai.ClearOrders();
            }
        }

        /// <summary>
        /// Does nothing if a dialog already exists. A dialog is only created when the ship has
        /// equipment grids, but mouse steering is disabled either way.
        /// </summary>
        void OpenShipModDialog() {
            var canvas = EntityManagers.Instance.Canvas;
            var shipModDialog = shipModDialogOnCanvas();
            var equipmentGrids = GetComponent<EquipmentGrids>();
            if (shipModDialog == null) {
                if (equipmentGrids.Grids.Length > 0) {
                    var dialog = Instantiate(
                        GuiConfiguration.instance.ShipModDialogPrefab,
                        canvas.transform);
                    dialog.GetComponent<ShipModDialog>().EquipmentGrids =
                        equipmentGrids;
                    // Must be read before DisableMouseSteering below, so the dialog records the
                    // mouse-steering state from before it opened.
                    dialog.GetComponent<ShipModDialog>().ShouldRestoreMouseSteering =
                        EntityManagers.Instance.SceneLogic.MouseSteeringEnabled;
                }
                EntityManagers.Instance.SceneLogic.DisableMouseSteering();
            }
        }

        static ShipModDialog shipModDialogOnCanvas() {
            return EntityManagers.Instance.ShipModDialog;
        }


        /// <summary>
        /// Starships fly on the starship axes; fighters on mouse look or the fighter axes.
        /// </summary>
        private bool ShouldSteerLikeStarship() {
            return steering.isStarship;
        }

        /// <summary>
        /// Returns 0 until the axis differs from its Start reading. Example: with a resting reading
        /// of 0.5, a reading of 0.5 gives 0 and 0.7 gives 0.7.
        /// </summary>
        private float GetFighterThrottleValue() {
            var fighterThrottleAxis = player.GetAxis(ATWI.Action.Throttle);
            if (!(fighterThrottleAxis - initialFighterThrottleSetting).isNearZero()) {
                return fighterThrottleAxis;
            }
            return 0;
        }

        float GetStarshipThrottleValue() {
            var starshipThrottleAxis = player.GetAxis(ATWI.Action.StarshipThrottle);
            if (!(starshipThrottleAxis - initialStarshipThrottleSetting).isNearZero()) {
                return starshipThrottleAxis;
            }
            return 0;
        }

        /// <summary>
        /// Example: axis 0.6 with sensitivity 2 gives 1.2, which is clamped to 1. With inverted
        /// pitch the result is -1.
        /// </summary>
        private float FighterAnalogPitch() {
            float ret = player.GetAxis(ATWI.Action.Pitch);
            if (MelvoVexSettings.IsInvertJoystickPitch) {
                ret *= -1;
            }
            return Mathf.Clamp(ret * MelvoVexSettings.JoystickSensitivity, -1, 1);
        }

        private float FighterAnalogYaw() {
            return Mathf.Clamp(player.GetAxis(
                ATWI.Action.Yaw) *
                MelvoVexSettings.JoystickSensitivity, -1, 1);
        }

        /// <summary>
        /// Only the first turret's override is checked. If it already equals modeToSet, every
        /// turret's override is cleared; otherwise every turret is set to modeToSet. With no
        /// turrets, the "Turrets" message is still posted.
        /// </summary>
        void ToggleModeOverrideOnAllTurrets(TurretMode modeToSet) {
            var valueToSet = AllTurrets
                .Select(t => t.TurretModeOverride)
                .FirstOptional()
                .Select(mode => mode == modeToSet)
                .OrElse(false) ?
                    Optional<TurretMode>.Empty : Optional<TurretMode>.Of(modeToSet);
            AllTurrets.ForEach(t => t.TurretModeOverride = valueToSet);
            valueToSet.IfPresent(v => {
                SystemMessageContainer.NewMessage("Turrets " + TurretModeDescriber.Name(v));
            }).IfNotPresent(() => {
                SystemMessageContainer.NewMessage("Cancel turret orders");
            });
        }
    }
}
