// The ship fitting dialog (ShipModDialog): the prefab GuiConfiguration hands to PlayerShip, and the sandbox's own
// copy with ShipModDialogSandboxData and its buttons wired to SandboxGameLogic. Each tab ("Components",
// "Ammunition", "Turrets", "Fleet" under "Tab panel") is a RadioButton showing its "<tab> view" panel, which holds
// the tab's logic with the containers and templates it clones; the templates carry the pointer handlers that the
// editor wires (Wiring.On). The dialog covers the canvas in screen pixels (1920x1080, origin bottom left), as the
// tabs' drop tests read the pointer: the vendor's lists are the column right of x 1400, the fleet's vendor strip
// lies above y 900 (its icons just below, at 860) and the grids are drawn one above the other on the ship image.
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.ShipSystems.Equipment;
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

		/// <summary>A better part of a hull's kind for a vendor ("Fighter reactor Mk2"): the hull's part with other stats.</summary>
		public static GameObject BetterPart(Hull hull, string kind, string mark, object stats) =>
			Get($"{hull.Name} {kind} {mark}", root => AddPart(root, hull, kind).Set(stats));

		public static GameObject FighterReactorMk2 => BetterPart(FighterHull, "reactor", "Mk2", new {
			mass = 2f, powerGenerator = new LORVEVEX.ShipSystems.Power.PowerGenerator().Set(new { generationRate = 60f, fuelUse = 0.3f }),
			powerStorages = new[] { Storage("Main", 150, 90) } });

		public static GameObject FighterShieldMk2 => BetterPart(FighterHull, "shield", "Mk2", new {
			mass = 2f, maxShieldRechargeRate = 10f, maxHitPoints = Dictionary(Facings(80, 2)) });

		/// <summary>The grids as the fitting dialog draws them: one above the other, 150 units apart.</summary>
		private static EquipmentGrid[] Stacked(IEnumerable<EquipmentGrid> grids) =>
			grids.Select((g, i) => { object grid = g; grid.Set("guiGridOffset", new Vector2(0, 150 * i)); return (EquipmentGrid)grid; }).ToArray();

		/// <summary>The sandbox's dialog: a template in the scene (under an inactive parent, so that its buttons can
		/// call the scene's SandboxGameLogic) that the logic instantiates on the canvas.</summary>
		public static Transform SandboxShipModDialog(Transform parent, SandboxGameLogic logic) {
			var root = Ui("Ship Mod Dialog", parent);
			var dialog = BuildShipModDialog(root, "Fleet");
			dialog.Set("prohibitModalClose", true);
			var actions = Place(Ui("Sandbox", root.transform), 1400, 20, 500, 60);
			foreach (var (label, method) in new[] { ("Previous vendor", "PreviousVendorAction"), ("Next vendor", "NextVendorAction"),
				("Start combat", "StartCombatAction"), ("Quit", "QuitAction") })
				Button(label, actions.transform, logic, method);
			root.Add<ShipModDialogSandboxData>(new {
				scenarioTitleText = root.transform.Find("Title"), fleetTabRadioButton = root.transform.Find("Tab panel/Fleet"),
			});
			return root.transform;
		}

		/// <summary>Lays a UI object out from its bottom left corner (x, y) in its parent's bottom-left-based space.</summary>
		private static GameObject Place(GameObject go, float x, float y, float width, float height) {
			var rt = go.GetComponent<RectTransform>();
			rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
			rt.sizeDelta = new Vector2(width, height);
			rt.localPosition = new Vector3(x, y);
			return go;
		}

		private static ShipModDialog BuildShipModDialog(GameObject root, string firstTab) {
			Place(root.Add<RectTransform>().gameObject, 0, 0, 1920, 1080);
			root.Add<AudioSource>();
			var dialog = root.Add<ShipModDialog>();
			Place(Text("Title", root.transform).gameObject, 660, 1040, 600, 40);
			var tabs = Place(Ui("Tab panel", root.transform), 100, 1000, 800, 40);
			T Tab<T>(string name, object fields) where T : ShipModDialogTab {
				var panel = Place(Ui(name + " view", root.transform, name == firstTab), 0, 0, 1920, 1080);
				Button(name, tabs.transform).gameObject.Add<RadioButton>(new { panel, initiallySelected = name == firstTab });
				return panel.Add<T>(fields).Set("shipModDialog", dialog);
			}
			GameObject Panel(string name, GameObject parent, float x = 0, float y = 0, float width = 100, float height = 100) =>
				Place(Ui(name, parent.transform), x, y, width, height);
			LayoutGroup List(string name, GameObject parent, float x) => Panel(name, parent, x, 100, 480, 850).Add<HorizontalLayoutGroup>();
			// A scrolled list as Unity's ScrollRect template names it: the rows go under "<name>/Viewport/Content".
			LayoutGroup Scrolled(string name, GameObject parent, float x) =>
				Panel("Content", Panel("Viewport", Panel(name, parent, x, 100, 480, 850), 0, 0, 480, 850), 0, 0, 480, 850).Add<HorizontalLayoutGroup>();
			Highlight Highlight(string name, Component over) {
				var h = Image(name, over.transform.parent).gameObject.Add<Highlight>();
				var area = over.GetComponent<RectTransform>();
				Place(h.gameObject, area.localPosition.x, area.localPosition.y, area.sizeDelta.x, area.sizeDelta.y);
				Text("Label", h.transform);
				return h;
			}
			// A list row's pointer handlers: hover shows it, leaving lets the description fade, dragging trades it.
			void Row(Component row, ShipModDialogTab tab, string enter, string beginDrag, string drag, string endDrag) {
				Wiring.On(row.gameObject, "enter", tab, enter, row);
				Wiring.On(row.gameObject, "exit", tab, "OnVendorItemMouseLeave");
				Wiring.On(row.gameObject, "beginDrag", tab, beginDrag, row);
				Wiring.On(row.gameObject, "drag", tab, drag);
				Wiring.On(row.gameObject, "endDrag", tab, endDrag);
			}

			var components = Tab<ComponentsTabLogic>("Components", null);
			var shipImage = Place(Image("Ship Image", components.transform).gameObject, 100, 250, 1200, 600);
			var grid = Place(Image("Grid template", shipImage.transform).gameObject, 0, 0, 100, 100);
			Text("Label", grid.transform);
			var part = Image("Component template", shipImage.transform);
			Row(part, components, "OnComponentMouseEnter", "BeginShipComponentDrag", "OnComponentDrag", "EndComponentDrag");
			var vendorItem = ListItem<VendorItemListItem>("Vendor item template", components.transform);
			vendorItem.transform.localPosition = new Vector3(240, 800);
			Row(vendorItem, components, "OnVendorItemMouseEnter", "BeginVendorComponentDrag", "OnComponentDrag", "EndComponentDrag");
			var vendorComponents = Scrolled("Scroll View", components.gameObject, 1400);
			components.Set(new {
				shipImage, shipGridTemplate = grid, componentImageTemplate = part, vendorComponentContainer = vendorComponents, vendorItemTemplate = vendorItem,
				vendorComponentContainerHighlight = Highlight("Vendor highlight", vendorComponents.transform.parent.parent), dropExtents = Image("Drop extents", components.transform),
			});

			var ammunition = Tab<AmmunitionTabLogic>("Ammunition", null);
			var cargo = ListItem<CargoListItem>("Ammunition template", ammunition.transform);
			cargo.transform.localPosition = new Vector3(240, 800);
			Row(cargo, ammunition, "OnAmmunitionItemMouseEnter", "BeginVendorCargoItemDrag", "OnVendorCargoItemDrag", "EndVendorCargoItemDrag");
			Wiring.On(cargo.gameObject, "click", ammunition, "ClickAmmunitionListItem", cargo);
			var shipAmmunition = Scrolled("ship list", ammunition.gameObject, 100);
			var vendorAmmunition = Scrolled("vendor list", ammunition.gameObject, 1400);
			ammunition.Set(new {
				vendorAmmunitionContainer = vendorAmmunition, shipAmmunitionContainer = shipAmmunition, ammunitionItemTemplate = cargo,
				freeAmmunitionSpaceLabelText = Text("Free space label", ammunition.transform), freeAmmunitionSpaceValueText = Text("Free space", ammunition.transform),
				vendorAmmunitionHighlight = Highlight("Vendor highlight", vendorAmmunition.transform.parent.parent),
				shipAmmunitionHighlight = Highlight("Ship highlight", shipAmmunition.transform.parent.parent),
			});

			var turrets = Tab<TurretsTabLogic>("Turrets", null);
			var row = Image("Turret template", turrets.transform).gameObject.Add<TurretListRow>();
			row.Set(new { nameText = Text("Name", row.transform), descriptionText = Text("Description", row.transform),
				commandDropdown = Ui("Command", row.transform).Add<Dropdown>() });
			turrets.Set(new { turretList = List("Turret list", turrets.gameObject, 100), turretListRowTemplate = row });

			var fleet = Tab<FleetTabLogic>("Fleet", null);
			var vendorPanel = Panel("Vendor ships", fleet.gameObject, 160, 820, 1600, 220);
			var fleetPanel = Panel("Fleet ships", fleet.gameObject, 160, 150, 1600, 600);
			var fleetShip = Image("Fleet ship template", fleetPanel.transform).gameObject;
			fleetShip.GetComponent<RectTransform>().anchorMin = fleetShip.GetComponent<RectTransform>().anchorMax = Vector2.zero;
			fleetShip.transform.localPosition = new Vector3(100, 100);
			var clicks = fleetShip.Add<DoubleClickableItem>();
			var flagShipMarker = Image("Flagship", fleetShip.transform);
			flagShipMarker.gameObject.SetActive(false);
			var icon = fleetShip.Add<DraggableShipIcon>(new {
				fleetTabLogic = fleet, flagShipMarker, selectionMarker = Image("Selected", fleetShip.transform),
			});
			Wiring.On(fleetShip, "enter", fleet, "OnFleetShipMouseOver", icon);
			Wiring.On(fleetShip, "exit", fleet, "OnVendorItemMouseLeave");
			Wiring.On(fleetShip, "beginDrag", icon, "OnDragBegin");
			Wiring.On(fleetShip, "beginDrag", fleet, "OnFleetShipDragBegin", icon);
			Wiring.On(fleetShip, "drag", icon, "OnDrag");
			Wiring.On(fleetShip, "drag", fleet, "OnFleetShipDrag", icon);
			Wiring.On(fleetShip, "endDrag", fleet, "OnFleetShipDragEnd", icon);
			Wiring.On(fleetShip, "click", fleet, "OnFleetShipClicked", icon);
			Wiring.On(fleetShip, "click", clicks, "OnClick");
			var vendorShip = Image("Vendor ship template", vendorPanel.transform).gameObject;
			vendorShip.GetComponent<RectTransform>().anchorMin = vendorShip.GetComponent<RectTransform>().anchorMax = Vector2.zero;
			vendorShip.transform.localPosition = new Vector3(100, 40);
			var vendorIcon = vendorShip.Add<VendorShipIcon>();
			Wiring.On(vendorShip, "enter", fleet, "OnVendorShipMouseOver", vendorIcon);
			Wiring.On(vendorShip, "exit", fleet, "OnVendorItemMouseLeave");
			Wiring.On(vendorShip, "beginDrag", fleet, "OnVendorShipDragBegin", vendorIcon);
			Wiring.On(vendorShip, "drag", fleet, "OnVendorShipDrag");
			Wiring.On(vendorShip, "endDrag", fleet, "OnVendorShipDragEnd", vendorIcon);
			var preview = Panel("Ship preview", fleet.gameObject, 1500, 400, 300, 300);
			fleet.Set(new {
				vendorPanel, fleetPanel, fleetShipTemplate = fleetShip, vendorShipTemplate = vendorShip,
				sellShipOverlay = Image("Sell ship", fleet.transform), vendorHighlight = Highlight("Vendor highlight", vendorPanel.transform),
				fleetHighlight = Highlight("Fleet highlight", fleetPanel.transform),
				damageOverlay = preview.Add<DamageOverlay>(new {
					displayObject = DamageOverlay.DisplayObject.TARGET, usedFromShipModDialog = true, imageDestinationOverride = preview }),
			});

			var actions = Panel("Actions", root, 100, 20, 1200, 200);
			actions.Add<HorizontalLayoutGroup>();
			var repair = Button("Repair All Button", actions.transform, dialog, "RepairAllButtonClick");
			repair.gameObject.Add<LorvevexFlexibleButton>();
			var vendorNotAvailable = Place(Ui("Vendor not available", root.transform, false), 660, 500, 600, 80);
			Text("Text", vendorNotAvailable.transform, "There are enemies nearby.");
			var dragged = Place(Image("Dragged object", root.transform).gameObject, 0, 0, 48, 48);
			Text("Count", dragged.transform);
			dragged.SetActive(false);
			dialog.Set(new {
				componentsTabLogic = components, ammunitionTabLogic = ammunition, turretsTabLogic = turrets, fleetTabLogic = fleet,
				componentDescriptionText = Text("Text", Panel("Description", actions).transform),
				powerAnalysisText = Text("Text", Panel("Power analysis", actions).transform),
				repairAllButton = repair, customActionsContainer = actions, customActionPrefab = CustomActionButton,
				creditsText = Place(Text("Credits", root.transform).gameObject, 1500, 1040, 300, 40), vendorNotAvailableMessage = vendorNotAvailable,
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
