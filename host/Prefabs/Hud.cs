// The mission HUD: the root "Canvas" that EntityManagers.Canvas finds beside a scene's BaseGameSceneLogic, with the
// layouts that widgets join by name (Widget.layoutName) and the system messages; and "GUI Configuration", the
// scene object holding the HUD prefabs that the game's scripts instantiate. Widgets go into HudLayouts; a new
// prefab the scripts read through GuiConfiguration gets a property here and a line in MissionHud.
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.UI.Components;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		public static readonly string[] HudLayouts = { "HUD Bottom Left", "HUD Bottom Right", "HUD Top Left", "HUD Top Right" };

		public static GameObject ThrottleMeter => Get("Throttle Meter", root => {
			root.Add<Widget>(new { layoutName = HudLayouts[0], layoutPosition = 0 });
			Image("Fill", root.transform).fillAmount = 0;
		});

		/// <summary>The missile list that PlayerShip instantiates; a bare placeholder until the HUD's widget is built.</summary>
		public static GameObject MissileWidget => Get("Missile Widget", root => root.Add<RectTransform>());

		public static GameObject MouseCursor => Get("Mouse Cursor", root => root.Add<Image>());

		/// <summary>The ship silhouette DamageOverlay shows: the children it finds by name ("Image/Icon", "Icons").</summary>
		public static GameObject VehicleImage => Get("Vehicle Image", root => {
			root.Add<RectTransform>();
			root.Add<MirrorableWidget>(new { layoutName = HudLayouts[0], alternativeLayoutName = HudLayouts[1] });
			var image = Ui("Image", root.transform);
			Image("Icon", image.transform);
			Ui("Icons", root.transform).Add<GridLayoutGroup>();
		});

		/// <summary>Builds the HUD in the scene being built: the root "Canvas" and "GUI Configuration".</summary>
		public static Canvas MissionHud() {
			var canvas = Ui("Canvas").Add<CanvasScaler>(new { referenceResolution = new Vector2(1920, 1080) }).GetComponent<Canvas>();
			foreach (var layout in HudLayouts) Ui(layout, canvas.transform).Add<HorizontalLayoutGroup>();
			var messages = Ui("System Messages", canvas.transform).Add<SystemMessageContainer>();
			var message = Image("Message", messages.transform);
			var text = Text("Text", message.transform);
			message.gameObject.Add<SystemMessage>(new { textComponent = text });
			message.gameObject.Add<LorvevexFlexibleButton>();
			messages.Set("itemTemplate", message.transform);

			Go("GUI Configuration").Add<GuiConfiguration>(new {
				shipModDialogPrefab = ShipModDialog, throttleMeterPrefab = ThrottleMeter, throttleMeterSprites = new[] { Sprite("Forward"), Sprite("Reverse") },
				missileWidgetPrefab = MissileWidget, mouseCursorPrefab = MouseCursor, vehicleImagePrefab = VehicleImage,
				defaultVehicleImageSprite = Sprite("Vehicle"), wreckMaterial = Asset<Material>("Wreck"), accuracyFromSpread = Curve(0, 1, 1, 0),
			});
			return canvas;
		}
	}
}
