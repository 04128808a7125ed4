// The mission HUD: the root "Canvas" that EntityManagers.Canvas finds beside a scene's BaseGameSceneLogic, with the
// layouts that widgets join by name (Widget.layoutName), the scene-placed widgets, dialogs and contextual tips (each
// with its own controls overlay); "GUI Configuration", the scene object holding the HUD prefabs that the game's
// scripts instantiate; and the HUD's event system. The radar joins the scene's StarshipCameraControl, so a scene builds
// its camera rig first.
using System;
using System.Linq;
using LORVEVEX.Controllers;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.ContextualHelp;
using LORVEVEX.ShipHUD.ContextualHelp.Tip;
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.ShipHUD.Utility;
using LORVEVEX.UI.Components;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		public static readonly string[] HudLayouts = { "HUD Bottom Left", "HUD Bottom Right", "HUD Top Left", "HUD Top Right" };

		public static GameObject ThrottleMeter => Get("Throttle Meter", root => {
			root.Add<Widget>(new { layoutName = HudLayouts[0], layoutPosition = 0 });
			Image("Fill", root.transform).fillAmount = 0;
		});

		/// <summary>The missile list that PlayerShip instantiates: "Label" and an inactive "row template".</summary>
		public static GameObject MissileWidget => Get("Missile Widget", root => {
			root.Add<RectTransform>();
			root.Add<MissileStatusWidget>(new { layoutName = HudLayouts[1], layoutPosition = 20 });
			Text("Label", root.transform, "Missiles");
			var row = Ui("row template", root.transform, false);
			row.Add<HorizontalLayoutGroup>();
			Text("count", row.transform);
			Text("name", row.transform);
		});

		public static GameObject MouseCursor => Get("Mouse Cursor", root => root.Add<Image>());

		/// <summary>The ship silhouette DamageOverlay fills: armour per side, shield bars, and the subsystem "Icons".</summary>
		public static GameObject VehicleImage => Get("Vehicle Image", root => {
			root.Add<RectTransform>();
			root.Add<MirrorableWidget>(new { layoutName = HudLayouts[0], layoutPosition = 10, alternativeLayoutName = HudLayouts[1], alternativeLayoutPosition = 10 });
			var image = Ui("Image", root.transform);
			Image("Icon", image.transform);
			foreach (var side in new[] { "Front", "Back", "Left", "Right", "Top", "Bottom" }) Image("Armor " + side, image.transform);
			foreach (var side in new[] { "Front", "Back", "Left", "Right" }) Image("Shield Bar " + side, image.transform);
			Image("Shield Top", image.transform);
			Image("Shield Bottom", image.transform);
			Ui("Icons", root.transform).Add<GridLayoutGroup>();
		});

		public static GameObject SubsystemIcon => Get("Subsystem Icon", root => {
			root.Add<Image>();
			Image("Icon", root.transform);
			Image("Crosshairs", root.transform);
		});

		/// <summary>A toast: its backdrop is the root's Image, with "Big text", "Small text" and an optional picture.</summary>
		public static GameObject Toast => Get("Toast", root => {
			root.Add<Image>().color = new Color(0, 0, 0, 0.6f);
			Text("Big text", root.transform);
			Text("Small text", root.transform);
			var picture = Ui("Picture", root.transform, false).AddComponent<Image>();
			root.Add<ToastMessage>(new { fadeInDelta = 0.1f, fadeInInterval = 0.05f, fadeOutDelta = 0.1f, fadeOutInterval = 0.05f, delayTime = 3f, extraImage = picture });
		});

		private static GameObject Picture(string name) => Get(name, root => root.Add<Image>());

		public static GameObject Blinking => Get("Blinking Overlay", root => {
			root.Add<Image>();
			root.Add<BlinkingOverlay>();
		});

		private static GameObject LayoutWidget(string name, string layout, int position) => Get(name, root => {
			root.Add<RectTransform>();
			root.Add<Widget>(new { layoutName = layout, layoutPosition = position });
		});

		public static GameObject Radar => Get("Radar", root => {
			root.Add<Image>();
			root.Add<Widget>(new { layoutName = HudLayouts[1], layoutPosition = 0 });
		});

		private static GameObject StatsText => Get("Stats Text", root => root.Add<Text>());

		private static GameObject FuelBar => Get("Power Meter Fuel Bar Template", root => {
			root.Add<Image>();
			Text("Label", root.transform);
		});

		private static GameObject SituationImage => Get("Situation Image", root => {
			root.Add<Image>();
			var destroyed = Image("Destroyed", root.transform);
			destroyed.gameObject.SetActive(false);
			var targeted = Image("Targeted", root.transform);
			targeted.gameObject.SetActive(false);
			root.Add<SituationMonitorImage>(new { destroyedImage = destroyed, targetedImage = targeted });
		});

		private static AudioClip Clip(string name, float length) => Asset<AudioClip>(name).Set("clipLength", length);

		/// <summary>A ControlsOverlay under parent (a tip's or a tutorial's): an inactive device graphic whose inactive
		/// binding image (with its inactive text) is copied per bound element.</summary>
		public static ControlsOverlay BindingsOverlay(Transform parent) {
			var overlay = Ui("Controls Overlay", parent);
			var device = Ui("Device", overlay.transform, false);
			var binding = Image("Binding", device.transform);
			binding.gameObject.SetActive(false);
			Ui("Text", binding.transform, false).AddComponent<Text>();
			device.Add<ControlsOverlayGraphic>(new { controllerImage = Image("Device Image", device.transform), bindingTemplate = binding });
			return overlay.Add<ControlsOverlay>(new { graphicTemplate = device });
		}

		/// <summary>The tips of a mission: name (what PlayerPrefs remembers), kind, text, the actions the controls
		/// overlay shows, and the tips that must have been seen first.</summary>
		private static readonly (string name, Type kind, string text, string[] inputs, string[] after)[] Tips = {
			("Fighter Look 1", typeof(FighterLook1Tip), "Move the mouse to look around", new[] { "Pitch", "Yaw" }, new string[0]),
			("Fighter Look 2", typeof(FighterLook2Tip), "Throttle up to fly forward", new[] { "Throttle" }, new[] { "Fighter Look 1" }),
			("Fighter Targeting 1", typeof(FighterTargeting1Tip), "Enemies on radar: target the next one", new[] { "NextTarget" }, new string[0]),
			("Target In Crosshairs", typeof(TargetObjInCrosshairsTip), "Target what is in your crosshairs", new[] { "NextTargetInCrosshairs" }, new string[0]),
			("Target Attacker", typeof(TargetAttackerTip), "You are under attack: target your attacker", new[] { "NextAttacker" }, new string[0]),
			("Target Damage Overlay", typeof(TargetDamageOverlayTip), "Your target's damage is shown on the right", new string[0], new string[0]),
			("Damage Overlay 1", typeof(DamageOverlay1Tip), "Your ship's damage is shown on the left", new string[0], new string[0]),
			("Damage Overlay 2", typeof(DamageOverlay2Tip), "Shields recharge over time", new string[0], new[] { "Damage Overlay 1" }),
			("Radar 1", typeof(Radar1Tip), "The radar shows what your sensors detect", new string[0], new string[0]),
			("Radar 2", typeof(Radar2Tip), "Red blips are enemies, magenta ones are not identified yet", new string[0], new[] { "Radar 1" }),
			("Radar 3", typeof(GenericTip), "Blips at the rim are behind you", new string[0], new[] { "Radar 2" }),
			("Stats Window 2", typeof(StatsWindow2Tip), "G forces above 0.8 are shown in red", new string[0], new string[0]),
			("Vendor Icon", typeof(VendorIconTip), "A vendor is in range: open the ship dialog to trade", new[] { "ShipDialog" }, new string[0]),
			("Warp To Target", typeof(WarpToTargetTip), "Your target is far away: warp to it", new[] { "WarpToTarget" }, new string[0]),
			("Starship Steering Joystick", typeof(StarshipSteering1JoystickTip), "Steer the starship with the stick", new[] { "StarshipPitch", "StarshipYaw" }, new string[0]),
			("Starship Steering", typeof(StarshipSteering1NoJoystickTip), "Steer the starship with the keys", new[] { "StarshipPitch", "StarshipYaw" }, new string[0]),
			("Turret Is Autonomous", typeof(TurretIsAutonomousTip), "Your turrets defend the ship on their own", new[] { "AllTurretsAttackMyTarget" }, new string[0]),
			("Anomaly Detected", typeof(AnomalyDetectedTip), "Your sensors found an anomaly", new string[0], new string[0]),
		};

		/// <summary>Builds the HUD in the scene being built: the root "Canvas" and "GUI Configuration".</summary>
		public static Canvas MissionHud() {
			var canvas = Ui("Canvas").Add<CanvasScaler>(new { referenceResolution = new Vector2(1920, 1080) }).GetComponent<Canvas>();
			var c = canvas.transform;
			foreach (var layout in HudLayouts) Ui(layout, c).Add<HorizontalLayoutGroup>();
			canvas.gameObject.Add<TargetTracking>();
			var building = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).GetRootGameObjects();
			building.Select(o => o.GetComponent<StarshipCameraControl>()).First(r => r != null).gameObject.Add<SimpleRadar>(new { imagePrefab = Radar, blipPrefab = Picture("Blip") });

			var messages = Ui("System Messages", c).Add<SystemMessageContainer>();
			var message = Image("Message", messages.transform);
			var text = Text("Text", message.transform);
			message.gameObject.Add<SystemMessage>(new { textComponent = text });
			message.gameObject.Add<LorvevexFlexibleButton>();
			messages.Set("itemTemplate", message.transform);

			Ui("Flight Stats", c).Add<StatsWidget>(new { widgetPrefab = LayoutWidget("Stats", HudLayouts[2], 0), textPrefab = StatsText });
			Ui("Own Damage", c).Add<DamageOverlay>(new { displayObject = DamageOverlay.DisplayObject.SELF });
			Ui("Target Damage", c).Add<DamageOverlay>(new { displayObject = DamageOverlay.DisplayObject.TARGET });

			var power = Ui("Power Meter", c);
			var bar = Image("Power Bar", power.transform);
			Text("Label", bar.transform);
			power.Add<PowerMeterWidget>(new { layoutName = HudLayouts[0], layoutPosition = 20, powerBarTemplate = bar, fuelBarTemplate = FuelBar });

			var warnings = Ui("Warnings", c);
			var warning = Ui("template", warnings.transform);
			Image("Background", warning.transform).color = Color.red;
			Text("Text", warning.transform);
			warning.Add<BlinkWarning>(new { audioSource = warning.Add<AudioSource>(new { clip = Clip("Beep", 0.1f) }), soundFrequencyCurve = Curve(0, 0.2f, 10, 1) });
			warnings.Add<WarningsWidget>();

			var monitor = Image("Situation Monitor", c);
			var foes = Ui("Foes", monitor.transform);
			var friends = Ui("Friends", monitor.transform);
			monitor.gameObject.Add<SituationMonitor>(new {
				foesSection = foes, foesSectionContent = Ui("Grid", foes.transform).Add<GridLayoutGroup>(),
				friendsSection = friends, friendsSectionContent = Ui("Grid", friends.transform).Add<GridLayoutGroup>(), imageTemplate = SituationImage,
			});

			var credits = Text("Credits", c);
			var delta = Text("Change", credits.transform);
			delta.gameObject.SetActive(false);
			credits.gameObject.Add<CreditsText>(new { deltaText = delta });

			// The widgets that show and hide by their Animator start in its "Hidden" state, as their controllers do.
			var vendor = Image("Vendor Icon", c).gameObject;
			vendor.Add<Animator>().Play("Hidden");
			vendor.Add<VendorIcon>();

			var warp = Image("Tactical Warp", c).gameObject;
			warp.Add<Animator>().Play("Hidden");
			Text("Title", warp.transform, "Tactical warp");
			Text Row(string label) {
				Text(label, warp.transform, label);
				return Text(label + " Value", warp.transform);
			}
			warp.Add<TacticalWarpStatusDialog>(new { courseValueText = Row("Obstacles"), speedValueText = Row("Speed"), powerValueText = Row("Power") });

			var comms = Image("Comms", c).gameObject;
			comms.Add<Animator>().Play("Hidden");
			var portrait = Image("Portrait", comms.transform);
			var source = Text("Source", comms.transform);
			var scroll = Ui("Scroll", comms.transform).AddComponent<ScrollRect>();
			var body = Text("Message", scroll.transform);
			body.gameObject.Add<ContentSizeFitter>();
			comms.Add<CommsDialog>(new { messageText = body, sourceText = source, image = portrait, audioSource = comms.Add<AudioSource>(), scrollRect = scroll });

			var tips = Ui("Contextual Tips", c);
			foreach (var (name, kind, tipText, inputs, after) in Tips) {
				var tip = Image(name, tips.transform).gameObject;
				Text("Text", tip.transform, tipText);
				tip.Add<Animator>().Play("Hidden");
				((ContextualTip)tip.AddComponent(kind)).Set(new { secondsBeforeHide = 6f, inputsToShowInOverlay = inputs, dependsOnTips = after, controlsOverlay = BindingsOverlay(tip.transform) });
			}

			var gui = Go("GUI Configuration");
			gui.Add<GuiConfiguration>(new {
				shipModDialogPrefab = ShipModDialog, throttleMeterPrefab = ThrottleMeter, throttleMeterSprites = new[] { Sprite("Forward"), Sprite("Reverse") },
				missileWidgetPrefab = MissileWidget, mouseCursorPrefab = MouseCursor, vehicleImagePrefab = VehicleImage, subsystemIconPrefab = SubsystemIcon,
				defaultVehicleImageSprite = Sprite("Vehicle"), wreckMaterial = Asset<Material>("Wreck"), accuracyFromSpread = Curve(0, 1, 1, 0),
				toastMessagePrefab = Toast, blinkingOverlayPrefab = Blinking, anomalyImagePrefab = Picture("Anomaly"),
				anomalyDetectedSound = Sound("Anomaly Detected", gui.transform).Set("clip", Clip("Anomaly", 1)),
				targetingRectImagePrefab = Picture("Target Bracket"), targetingTrackerImagePrefab = Picture("Lead Marker"),
				targetingTrackerNormalSprite = Sprite("Lead"), targetingTrackerDontShootSprite = Sprite("Don't shoot"),
				targetingArrowImagePrefab = Picture("Target Arrow"), gunsLaserPointerDotPrefab = Picture("Aim Dot"), missileLockIndicatorPrefab = Picture("Missile Lock"),
				targetingSubsystemVisibleSprite = Sprite("Subsystem visible"), targetingSubsystemObstructedSprite = Sprite("Subsystem obstructed"),
				targetingSubsystemMarkerPrefab = Picture("Subsystem Marker"),
			});
			Scenes.EventSystem();
			return canvas;
		}
	}
}
