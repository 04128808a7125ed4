// The ship fitting dialog (ShipModDialog): the prefab GuiConfiguration hands to PlayerShip, and the sandbox's own
// copy with ShipModDialogSandboxData and its buttons wired to SandboxGameLogic. Each tab ("Components",
// "Ammunition", "Turrets", "Fleet" under "Tab panel") is a RadioButton showing its "<tab> view" panel, which holds
// the tab's logic with the containers and templates it clones; the tabs' own drag and click handlers are wired
// by whoever builds out that tab (Wiring.On on the templates).
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		public static GameObject ShipModDialog => Get("Ship Mod Dialog", root => BuildShipModDialog(root, "Components"));

		public static GameObject CustomActionButton => Get("Custom Action", root => {
			Text("Text", root.transform);
			root.Add<Button>();
			root.Add<LorvevexFlexibleButton>();
		});

		/// <summary>The sandbox's dialog: a template in the scene (under an inactive parent, so that its buttons can
		/// call the scene's SandboxGameLogic) that the logic instantiates on the canvas.</summary>
		public static Transform SandboxShipModDialog(Transform parent, SandboxGameLogic logic) {
			var root = Ui("Ship Mod Dialog", parent);
			var dialog = BuildShipModDialog(root, "Fleet");
			dialog.Set("prohibitModalClose", true);
			var actions = Ui("Sandbox", root.transform);
			foreach (var (label, method) in new[] { ("Previous vendor", "PreviousVendorAction"), ("Next vendor", "NextVendorAction"),
				("Start combat", "StartCombatAction"), ("Quit", "QuitAction") })
				Button(label, actions.transform, logic, method);
			root.Add<ShipModDialogSandboxData>(new {
				scenarioTitleText = root.transform.Find("Title"), fleetTabRadioButton = root.transform.Find("Tab panel/Fleet"),
			});
			return root.transform;
		}

		private static ShipModDialog BuildShipModDialog(GameObject root, string firstTab) {
			root.Add<RectTransform>();
			root.Add<AudioSource>();
			var dialog = root.Add<ShipModDialog>();
			Text("Title", root.transform);
			var tabs = Ui("Tab panel", root.transform);
			T Tab<T>(string name, object fields) where T : ShipModDialogTab {
				var panel = Ui(name + " view", root.transform, name == firstTab);
				Button(name, tabs.transform).gameObject.Add<RadioButton>(new { panel, initiallySelected = name == firstTab });
				return panel.Add<T>(fields).Set("shipModDialog", dialog);
			}
			GameObject Panel(string name, GameObject parent) => Ui(name, parent.transform);
			LayoutGroup List(string name, GameObject parent) => Panel(name, parent).Add<HorizontalLayoutGroup>();
			Highlight Highlight(string name, GameObject parent) {
				var h = Image(name, parent.transform).gameObject.Add<Highlight>();
				Text("Label", h.transform);
				return h;
			}

			var components = Tab<ComponentsTabLogic>("Components", null);
			var shipImage = Image("Ship image", components.transform);
			var grid = Image("Grid template", shipImage.transform);
			Text("Label", grid.transform);
			components.Set(new {
				shipImage, shipGridTemplate = grid, componentImageTemplate = Image("Component template", shipImage.transform),
				vendorComponentContainer = List("Vendor components", components.gameObject),
				vendorItemTemplate = ListItem<VendorItemListItem>("Vendor item template", components.transform),
				vendorComponentContainerHighlight = Highlight("Vendor highlight", components.gameObject), dropExtents = Image("Drop extents", components.transform),
			});

			var ammunition = Tab<AmmunitionTabLogic>("Ammunition", null);
			ammunition.Set(new {
				vendorAmmunitionContainer = List("Vendor ammunition", ammunition.gameObject), shipAmmunitionContainer = List("Ship ammunition", ammunition.gameObject),
				ammunitionItemTemplate = ListItem<CargoListItem>("Ammunition template", ammunition.transform),
				freeAmmunitionSpaceLabelText = Text("Free space label", ammunition.transform), freeAmmunitionSpaceValueText = Text("Free space", ammunition.transform),
				vendorAmmunitionHighlight = Highlight("Vendor highlight", ammunition.gameObject), shipAmmunitionHighlight = Highlight("Ship highlight", ammunition.gameObject),
			});

			var turrets = Tab<TurretsTabLogic>("Turrets", null);
			var row = Image("Turret template", turrets.transform).gameObject.Add<TurretListRow>();
			row.Set(new { nameText = Text("Name", row.transform), descriptionText = Text("Description", row.transform),
				commandDropdown = Ui("Command", row.transform).Add<Dropdown>() });
			turrets.Set(new { turretList = List("Turret list", turrets.gameObject), turretListRowTemplate = row });

			var fleet = Tab<FleetTabLogic>("Fleet", null);
			var vendorPanel = Panel("Vendor ships", fleet.gameObject);
			var fleetPanel = Panel("Fleet ships", fleet.gameObject);
			vendorPanel.Add<RectTransform>().sizeDelta = new Vector2(1600, 200);
			fleetPanel.Add<RectTransform>().sizeDelta = new Vector2(1600, 600);
			var fleetShip = Image("Fleet ship template", fleetPanel.transform).gameObject;
			fleetShip.transform.localPosition = new Vector3(-780, -280);
			fleetShip.Add<DoubleClickableItem>();
			fleetShip.Add<DraggableShipIcon>(new {
				fleetTabLogic = fleet, flagShipMarker = Image("Flagship", fleetShip.transform), selectionMarker = Image("Selected", fleetShip.transform),
			});
			var vendorShip = Image("Vendor ship template", vendorPanel.transform).gameObject;
			vendorShip.Add<VendorShipIcon>();
			var preview = Panel("Ship preview", fleet.gameObject);
			fleet.Set(new {
				vendorPanel, fleetPanel, fleetShipTemplate = fleetShip, vendorShipTemplate = vendorShip,
				sellShipOverlay = Image("Sell ship", fleet.transform), vendorHighlight = Highlight("Vendor highlight", fleet.gameObject),
				fleetHighlight = Highlight("Fleet highlight", fleet.gameObject),
				damageOverlay = preview.Add<DamageOverlay>(new {
					displayObject = DamageOverlay.DisplayObject.TARGET, usedFromShipModDialog = true, imageDestinationOverride = preview }),
			});

			var actions = Panel("Actions", root);
			actions.Add<HorizontalLayoutGroup>();
			var repair = Button("Repair", actions.transform, dialog, "RepairAllButtonClick");
			repair.gameObject.Add<LorvevexFlexibleButton>();
			var vendorNotAvailable = Ui("Vendor not available", root.transform, false);
			Text("Text", vendorNotAvailable.transform, "There are enemies nearby.");
			var dragged = Image("Dragged object", root.transform);
			Text("Count", dragged.transform);
			dragged.gameObject.SetActive(false);
			dialog.Set(new {
				componentsTabLogic = components, ammunitionTabLogic = ammunition, turretsTabLogic = turrets, fleetTabLogic = fleet,
				componentDescriptionText = Text("Text", Panel("Description", actions).transform),
				powerAnalysisText = Text("Text", Panel("Power analysis", actions).transform),
				repairAllButton = repair, customActionsContainer = actions, customActionPrefab = CustomActionButton,
				creditsText = Text("Credits", root.transform), vendorNotAvailableMessage = vendorNotAvailable,
				dragObjectTemplate = dragged, pickFailedSound = Asset<AudioClip>("Pick failed"), dropFailedSound = Asset<AudioClip>("Drop failed"),
			});
			return dialog;
		}

		/// <summary>A list row (BaseListItem): an Image with "Name" and "Description" texts and an "Icon".</summary>
		private static T ListItem<T>(string name, Transform parent) where T : MonoBehaviour {
			var item = Image(name, parent);
			return item.gameObject.Add<T>().Set(new {
				nameText = Text("Name", item.transform), descriptionText = Text("Description", item.transform), iconImage = Image("Icon", item.transform),
			});
		}
	}
}
