/*
 * Runs the ship refit dialog: it tracks one ship's equipment grids, the vendor in range or an
 * override, and a drag of an item's icon between lists, driven by mouse or gamepad. Redraws go
 * through RedrawDialog, which runs when a grid changes, when the once-a-second poll sees the
 * vendor or the nearby-pirate status change, and after repairs and custom actions. The tab logic
 * objects share the drag state and the description and failure helpers kept here. The nested stats
 * class builds ship figures, optionally with one component swapped, so the power analysis can
 * print current against proposed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.UI.Components;
using LORVEVEX.Utility;
using LORVEVEX.UnityExtensions;
using JetBrains.Annotations;
using Rewired;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using Object = UnityEngine.Object;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
	public partial class ShipModDialog : MonoBehaviour, ModalDialogScript
	{
		/// <summary>
		/// How many units the current drag carries; BeginObjectDrag resets it to 1 for every new
		/// drag.
		/// </summary>
		private int draggedCount = 1;

		public string ModalDebugName => "Ship mod dialog";

		// Configuration
		[Header("Configuration")] [SerializeField]
		private EquipmentGrids equipmentGrids;

		/// <summary>
		/// When true, the ship-dialog button does not close the dialog and CanBeDismissed reports
		/// false.
		/// </summary>
		[SerializeField] private bool prohibitModalClose;

		public bool ShouldRestoreMouseSteering { get; set; }

		[SerializeField] private EquipmentVendor vendorOverride;

		public EquipmentVendor Vendor => vendor;

		/// <summary>
		/// Stored for the fleet tab; EffectiveFlagShip asks that tab, not this field.
		/// </summary>
		[SerializeField] private SpaceShip flagShipOverride;

		// Dependencies
		[Header("Dependencies")] [SerializeField]
		private RectTransform dragObjectTemplate;

		[SerializeField] private EventSystem eventSystem;

		// Tabs
		[Header("Tabs")] [SerializeField] private ComponentsTabLogic componentsTabLogic;
		[SerializeField] private AmmunitionTabLogic ammunitionTabLogic;
		[SerializeField] private TurretsTabLogic turretsTabLogic;
		[SerializeField] private FleetTabLogic fleetTabLogic;

		// Other
		[Header("Other")] [SerializeField] public Text componentDescriptionText;
		[SerializeField] public Text powerAnalysisText;
		[SerializeField] private Button repairAllButton;
		[SerializeField] private LayoutGroup customActionsContainer;
		[SerializeField] private Transform customActionPrefab;
		[SerializeField] private Text creditsText;
		[SerializeField] private Transform vendorNotAvailableMessage;

		// Sounds
		[Header("Sounds")]
		[SerializeField]
		private AudioClip pickFailedSound;

		[SerializeField] private AudioClip dropFailedSound;

		// Internals
		private const float DRAGGED_OBJECT_TEMPLATE_SIZE = 48f;

		/// <summary>
		/// Holds the vendor poll subscription from Start and is disposed in OnDestroy, which stops
		/// the poll with the dialog.
		/// </summary>
		private CompositeDisposable disposables = new CompositeDisposable();

		/// <summary>
		/// Icon copied from dragObjectTemplate while a drag is in progress; null when nothing is
		/// being dragged.
		/// </summary>
		private RectTransform draggedObject;
		/// <summary>
		/// Payload of the current drag; non-null means a drag is active, and ObjectSubmit and the
		/// controller branch of Update both test it.
		/// </summary>
		private object draggedData;
		private RectTransform dragOrigin;
		/// <summary>
		/// Vendor the dialog last drew for, compared against EffectiveVendor by the poll to detect
		/// a change.
		/// </summary>
		private EquipmentVendor vendor;
		private bool isVendorDisabledDueToHostiles;

		private AudioSource uiSoundSource;

		public RectTransform DraggedObject => draggedObject;

		/// <summary>
		/// True while a gamepad moves the dragged icon; mouse handling in OnObjectDrag stands down
		/// during this mode.
		/// </summary>
		private bool isDraggingFromController;
		/// <summary>
		/// Path, relative to this dialog, of the control selected when a controller drag began,
		/// used to restore selection after the drop.
		/// </summary>
		private string selectedObjectPath;

		public bool IsVendorDisabledDueToHostiles => isVendorDisabledDueToHostiles;
		
		public bool ProhibitModalClose
		{
			get => prohibitModalClose;
			set => prohibitModalClose = value;
		}
		public object DraggedData
		{
			get => draggedData;
			set => draggedData = value;
		}
		public RectTransform DragOrigin
		{
			get => dragOrigin;
			set => dragOrigin = value;
		}
		public int DraggedCount
		{
			get => draggedCount;
			set => draggedCount = value;
		}

		public Text ComponentDescriptionText => componentDescriptionText;
		public EquipmentGrids EquipmentGrids
		{
			get => equipmentGrids;
			// Moves the grid-changed subscription from the old grids to the new ones, so only the
			// assigned ship's changes trigger a redraw.
			set
			{
				if (equipmentGrids != null)
				{
					equipmentGrids.RaiseEquipmentGridChangedEvent -= OnComponentGridChanged;
				}

				equipmentGrids = value;

				if (value != null)
				{
					equipmentGrids.RaiseEquipmentGridChangedEvent += OnComponentGridChanged;
				}
			}
		}

		private bool vendorOverridePresent;
		public EquipmentVendor VendorOverride
		{
			get => vendorOverride;
			set
			{
				vendorOverride = value;
				// Lets an override assigned in code win even after the serialized field is
				// checked; a null assignment falls back to the vendor in range.
				vendorOverridePresent = value != null;
			}
		}

		/// <summary>
		/// An override set either here or in the inspector takes precedence; otherwise the ship's
		/// Steering supplies whichever vendor is in range, possibly null.
		/// </summary>
		public EquipmentVendor EffectiveVendor => vendorOverridePresent || vendorOverride != null
		                                          ? vendorOverride
		                                          : equipmentGrids.GetComponent<Steering>() .VendorInRange;

		public SpaceShip FlagShipOverride
		{
			get => flagShipOverride;
			set => flagShipOverride = value;
		}
		public SpaceShip EffectiveFlagShip => fleetTabLogic.EffectiveFlagShip;

		/// <summary>
		/// Undoes what Start set up: the event subscription, the EntityManagers reference and the
		/// modal stack entry, then restores mouse steering if asked and stops the vendor poll.
		/// </summary>
		void OnDestroy()
		{
			if (equipmentGrids != null)
			{
				equipmentGrids.RaiseEquipmentGridChangedEvent -= OnComponentGridChanged;
			}

			if (EntityManagers.Instance)
			{
				EntityManagers.Instance.ShipModDialog = null;
			}

			RootLogic.RemoveModalFromStack(this);

			if (ShouldRestoreMouseSteering && EntityManagers.Instance != null)
			{
				EntityManagers.Instance.SceneLogic.EnableMouseSteering();
			}

			disposables.Dispose();
		}

		private void OnComponentGridChanged(object sender, EventArgs e)
		{
			RedrawDialog();
		}

		/// <summary>
		/// Runs as a coroutine: registers the dialog, starts a one-second poll of the effective
		/// vendor, draws once, then fills the power analysis after the first frame has finished
		/// rendering.
		/// </summary>
		IEnumerator Start()
		{
			uiSoundSource = GetComponent<AudioSource>();

			EntityManagers.Instance.ShipModDialog = this;
			RootLogic.AddModalToStack(this);

			disposables.Add(Observable.Interval(TimeSpan.FromSeconds(1))
				.Select(_ => EffectiveVendor)
				.Subscribe(RefreshVendorStatus));

			// Drawn once here, as the poll below redraws only on a change: with no vendor in range it
			// would leave the credits and the repair button as the prefab has them.
			RedrawDialog();
			RefreshVendorStatus(EffectiveVendor);

			yield return new WaitForEndOfFrame();

			RefreshPowerAnalysis(null, null);
		}

		/// <summary>
		/// Redraws at most twice per call, only when the vendor changed or the hostile flag
		/// flipped, so the one-second poll does not rebuild the dialog every tick.
		/// </summary>
		private void RefreshVendorStatus(EquipmentVendor v)
		{
			if (v != vendor)
			{
				vendor = v;
				RedrawDialog();
			}

			// With a vendor, any non-destroyed pirate radar target within 800 units of the ship
			// disables trading; with no vendor the flag is always false.
			var isNearHostiles = vendor != null
			                  && EntityManagers.Instance.radarTargets.All().Where(rt => !rt.IsDestroyed)
				                     .Any(rt => rt.race == Race.PIRATES 
							                    && equipmentGrids.transform.DistanceTo(rt) <= 800f);

			if (isVendorDisabledDueToHostiles != isNearHostiles)
			{
				isVendorDisabledDueToHostiles = isNearHostiles;
				RedrawDialog();
			}
		}

		void Update()
		{
			if (vendor != null)
			{
				// Only actions with an UpdateCallback are refreshed each frame, and each refresh
				// reapplies label, price and interactable state to its button.
				vendor.CustomActions
				      .Where(c => c.UpdateCallback != null)
				      .ForEach(c =>
				               {
					               c.UpdateCallback.Invoke(c);
					               UpdateCustomAction(c);
				               });
			}

			if (RootLogic.Player.GetButtonDown(ATWI.Action.ShipDialog) && !prohibitModalClose)
			{
				DismissModal();
			}

			// Controller drag mode: the stick moves the icon, the tab logic gets the same drag and
			// drop calls a mouse would produce, and Submit drops the item.
			if (isDraggingFromController && draggedData != null)
			{
				var isDraggingCargoItem = draggedData is CargoListItem;

				// Reads the stronger of the two bindings on each axis, so either the flight or the
				// menu stick can steer the icon.
				var d = new Vector3(GetAxisMax(ATWI.Action.Yaw, ATWI.Action.Horizontal),
				                    GetAxisMax(ATWI.Action.Pitch, ATWI.Action.Vertical),
				                    0);

				// Full deflection moves the icon 800 units per second, independent of frame rate.
				draggedObject.transform.Translate(d * Time.deltaTime * 800);

				if (isDraggingCargoItem)
				{
					ammunitionTabLogic.OnVendorCargoItemDrag(null);
				}
				else
				{
					componentsTabLogic.OnComponentDrag(null);
				}

				if (RootLogic.Player.GetButtonDown(ATWI.Action.Submit))
				{
					if (isDraggingCargoItem)
					{
						ammunitionTabLogic.EndVendorCargoItemDrag(null);
					}
					else
					{
						componentsTabLogic.EndComponentDrag(null);
					}

					// Hands navigation back to the event system, which ObjectSubmit turned off so
					// the stick would drive the icon instead.
					eventSystem.sendNavigationEvents = true;
					isDraggingFromController = false;

					if (selectedObjectPath != null)
					{
						// Selection is restored on the next frame, after the drop has redrawn the
						// lists; if the old control is gone, the first Selectable under its former
						// parent is selected instead.
						Observable.NextFrame()
						          .Take(1)
						          .Subscribe(_ =>
						                     {
							                     var selection = transform.Find(selectedObjectPath);

							                     if (selection == null)
							                     {
								                     var selectionDir =
									                     transform.Find(Path.GetDirectoryName(selectedObjectPath));

								                     if (selectionDir != null)
								                     {
									                     selection = InstantOptional<Selectable>
									                                 .FromNullable(selectionDir.GetComponentInChildren<Selectable>())
									                                 .Select(t => t.transform).OrDefault;
								                     }
							                     }

							                     if (selection != null)
							                     {
								                     eventSystem.SetSelectedGameObject(selection.gameObject);
							                     }
						                     });
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds everything from the current ship and vendor; with no grids assigned it does
		/// nothing. Any icon being dragged is destroyed and its data dropped, since the lists it
		/// came from are rebuilt.
		/// </summary>
		public void RedrawDialog()
		{
			if (equipmentGrids == null)
			{
				return;
			}

			vendor = EffectiveVendor;

			// Clear out dragged object
			if (draggedObject != null)
			{
				Destroy(draggedObject.gameObject);
				draggedData = null;
			}

			// Tabs are redrawn only while active.
			if (componentsTabLogic.isActiveAndEnabled)
			{
				componentsTabLogic.Redraw();
			}

			// Hide drag-related
			dragObjectTemplate.gameObject.SetActive(false);

			RefreshPowerAnalysis(null, null);

			RedrawVendorItems();

			if (ammunitionTabLogic.isActiveAndEnabled)
			{
				ammunitionTabLogic.Redraw();
			}

			var credits = equipmentGrids.GetComponent<CreditsHolder>();
			// A ship without a CreditsHolder shows an empty credits line.
			creditsText.text = credits != null ? "Credits: " + credits.Credits : "";

			if (turretsTabLogic.isActiveAndEnabled)
			{
				turretsTabLogic.Redraw();
			}

			if (fleetTabLogic.isActiveAndEnabled)
			{
				fleetTabLogic.Redraw();
			}
		}

		/// <summary>
		/// Rebuilds the vendor area: the repair button's state and label, then one new button per
		/// custom action.
		/// </summary>
		private void RedrawVendorItems()
		{
			ammunitionTabLogic.Redraw();

			// Destroys every direct child of the container except the description text block, the
			// power analysis block and the repair button, which therefore must stay direct
			// children of it.
			ClearList(customActionsContainer,
			          componentDescriptionText.transform.parent,
			          powerAnalysisText.transform.parent,
			          repairAllButton.transform);

			if (vendor != null)
			{
				var repairCost = CalcRepairCost();
				repairAllButton.gameObject.SetActive(true);
				// Selectable repair button
				repairAllButton.interactable = !isVendorDisabledDueToHostiles
				                            && vendor.CanRepair
				                            && repairCost > 0 && repairCost <= PlayerMoney();

				repairAllButton.GetComponentInChildren<Text>().text = "Repair & refill (" +
				                                                       TextFormatter.FormatPrice(repairCost,
				                                                                                 PlayerMoney()) + ")";

				repairAllButton.GetComponent<LorvevexFlexibleButton>().RebuildLayout();

				// Create and populate vendor items
				vendor.CustomActions.ForEach(c =>
				                             {
					                             // Each action gets a fresh button; InitCallback runs
					                             // before the click handler and the button reference
					                             // are set.
					                             var button = Instantiate(customActionPrefab,
					                                                      customActionsContainer.transform);

					                             var customActionButton = button.GetComponent<Button>();

					                             c.InitCallback.Invoke(c);

					                             customActionButton.onClick.AddListener(() =>
					                                                                    {
						                                                                    RootLogic
							                                                                    .PlayButtonClickSound();
						                                                                    c.Callback.Invoke(c);
						                                                                    // The redraw after a click destroys and recreates
						                                                                    // all action buttons, so a callback's effects show
						                                                                    // on new buttons.
						                                                                    RedrawDialog();
					                                                                    });

					                             c.Button = customActionButton;
					                             UpdateCustomAction(c);
				                             });

				// Forces layout now so the new buttons are sized within this frame.
				LayoutRebuilder.ForceRebuildLayoutImmediate(customActionsContainer.GetComponent<RectTransform>());

				vendorNotAvailableMessage.gameObject.SetActive(isVendorDisabledDueToHostiles);
			} else
			{
				repairAllButton.gameObject.SetActive(false);
			}
		}

		private void UpdateCustomAction(CustomAction c)
		{
			// A free action shows only its label; a priced one appends the formatted price in
			// parentheses.
			var action = c.Price == 0
				? ""
				: " (" + TextFormatter.FormatPrice(c.Price, PlayerMoney()) + ")";

			c.Button.name = c.Label;
			c.Button.GetComponentInChildren<Text>().text = c.Label + action;
			// Disabled when pirates are near, when the action reports itself disabled, or when its
			// price exceeds the player's credits.
			c.Button.interactable = !isVendorDisabledDueToHostiles && c.IsEnabled && c.Price <= PlayerMoney();
			c.Button.GetComponent<LorvevexFlexibleButton>().RebuildLayout();
		}

		/// <summary>
		/// Destroys only direct children of list that are not in dontDeleteThese.
		/// GetComponentsInChildren skips inactive objects by default, so inactive children survive,
		/// and Unity destroys objects at the end of the frame, so removed children still exist
		/// until then.
		/// </summary>
		public static void ClearList(Transform list, params Transform[] dontDeleteThese)
		{
			foreach (var t in list.transform.GetComponentsInChildren<Transform>()
			               .Where(i => i.parent == list.transform && !dontDeleteThese.Contains(i)))
			{
				Destroy(t.gameObject);
			}
		}

		public static void ClearList(LayoutGroup list, params Transform[] dontDeleteThese)
		{
			ClearList(list.transform, dontDeleteThese);
		}

		/// <summary>
		/// Expects a drag in progress: draggedObject must be set.
		/// </summary>
		public void DestroyDraggedObjectAndRedraw()
		{
			Destroy(draggedObject.gameObject);
			draggedData = null;
			RedrawDialog();
		}

		public void FailPick(string reason)
		{
			PlaySound(pickFailedSound);
			componentDescriptionText.text = reason;
		}

		/// <summary>
		/// The default empty reason clears the description text while the failure sound plays.
		/// </summary>
		public void FailDrop(string reason = "")
		{
			PlaySound(dropFailedSound);
			componentDescriptionText.text = reason;
		}

		private Coroutine descriptionDisappearRoutine;

		/// <summary>
		/// Restarts the 0.3-second timer that clears the description, so repeated calls keep
		/// extending it.
		/// </summary>
		public void RetriggerDisappearDescription()
		{
			if (descriptionDisappearRoutine != null)
			{
				StopCoroutine(descriptionDisappearRoutine);
			}

			descriptionDisappearRoutine = StartCoroutine(DescriptionDisappear());
		}

		/// <summary>
		/// Cancels any pending clear, so the text stays until the next
		/// RetriggerDisappearDescription.
		/// </summary>
		public void ShowDescription(string description)
		{
			if (descriptionDisappearRoutine != null)
			{
				StopCoroutine(descriptionDisappearRoutine);
			}

			if (componentDescriptionText.text != description)
			{
				componentDescriptionText.text = description;
			}
		}

		public void OnVendorItemMouseLeave()
		{
		}

		/// <summary>
		/// After the delay, clears the description and puts back the power analysis for the
		/// unmodified ship.
		/// </summary>
		private IEnumerator DescriptionDisappear()
		{
			yield return new WaitForSeconds(.3f);
			componentDescriptionText.text = "";
			RefreshPowerAnalysis(null, null);
		}

		/// <summary>
		/// Replaces any existing icon with a fresh copy of the template showing objectIcon, and
		/// starts the count at one.
		/// </summary>
		public void BeginObjectDrag(Sprite objectIcon, object dragData)
		{
			if (draggedObject != null)
			{
				Destroy(draggedObject.gameObject);
			}

			draggedObject = Instantiate(dragObjectTemplate, transform);
			draggedObject.GetComponent<Image>().sprite = objectIcon;
			draggedObject.gameObject.SetActive(true);

			draggedData = dragData;
			draggedCount = 1;
		}

		/// <summary>
		/// Gamepad submit: ignored while a drag is active. If objectAction starts a drag, the icon
		/// is placed on the selected control, its path is stored for restoring selection, and the
		/// stick takes over moving the icon.
		/// </summary>
		public void ObjectSubmit(Action objectAction)
		{
			if (draggedData == null)
			{
				objectAction();

				if (draggedData != null)
				{
					draggedObject.position = eventSystem.currentSelectedGameObject.transform.position;
					selectedObjectPath = eventSystem.currentSelectedGameObject.transform.PathTo(transform);

					eventSystem.sendNavigationEvents = false;
					isDraggingFromController = true;
				}
			}
		}

		/// <summary>
		/// Converts the world origin into the container's local space and tests whether its local x
		/// plus xPosition is non-negative.
		/// </summary>
		public bool IsPositionOverContainer(LayoutGroup container, float xPosition)
		{
			return container.GetComponent<RectTransform>().InverseTransformPoint(Vector2.zero).x + xPosition >= 0.0f;
		}

		/// <summary>
		/// Mouse drag only. Screen pixels are scaled to a 1920 by 1080 reference: on a 1280 by 720
		/// screen, the mouse at (960, 540) gives (1440, 810), and a 2 by 1 span shifts that by (48,
		/// 24) to (1392, 786), centring the icon.
		/// </summary>
		public void OnObjectDrag(Vector2 gridSpan)
		{
			if (draggedObject == null || isDraggingFromController)
			{
				return;
			}

			var mousePosition = RootLogic.MousePosition;

			float width = Screen.width;
			float height = Screen.height;

			float x = mousePosition.x / width * 1920;
			float y = mousePosition.y / height * 1080;

			draggedObject.anchoredPosition = new Vector2(x, y) - (gridSpan * DRAGGED_OBJECT_TEMPLATE_SIZE * 0.5f);
		}

		/// <summary>
		/// Controller drags report the icon's world position plus half its rect size; mouse drags
		/// report the pointer scaled to 1920 by 1080, as in OnObjectDrag.
		/// </summary>
		public Vector2 GetDropPosition()
		{
			if (isDraggingFromController)
			{
				return draggedObject.transform.position.WithoutZ() + draggedObject.rect.size / 2;
			}

			float width = Screen.width;
			float height = Screen.height;

			return new Vector2(RootLogic.MousePosition.x / width * 1920,
			                   RootLogic.MousePosition.y / height * 1080);
		}

		/// <summary>
		/// Tests every integer position inside rectA against rectB, so cost grows with rectA's
		/// area, and an empty rectA never intersects.
		/// </summary>
		public static bool RectsIntersect(RectInt rectA, RectInt rectB)
		{
			foreach (var ap in rectA.allPositionsWithin)
			{
				if (rectB.Contains(ap))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Does nothing if the cost exceeds the player's credits. Otherwise it refills decoys and
		/// fuel, recharges power, repairs every Damage under the grids and every destroyed turret's
		/// connected object, then deducts the cost.
		/// </summary>
		public void RepairAllButtonClick()
		{
			RootLogic.PlayButtonClickSound();
			var repairCost = CalcRepairCost();

			if (repairCost > PlayerMoney())
			{
				return;
			}

			var steering = equipmentGrids.GetComponent<Steering>();
			steering.RefillDecoys();
			steering.Refuel();

			equipmentGrids.GetComponent<PowerSystem>()
			              .RechargeAllIgnoreLimits();

			var damages = equipmentGrids.GetComponentsInChildren<Damage>();

			foreach (var damage in damages)
			{
				damage.RepairAll();
			}

			// Takes only turrets whose connected object exists and has a Damage component, so the
			// repair loop below can read it without a null check.
			var turrets = equipmentGrids.Components.Where(c => c is BaseTurretComponent)
			                            .Cast<BaseTurretComponent>()
			                            .Where(t => t.connectedObject() != null
			                                     && t.connectedObject() .GetComponent<Damage>() != null);

			foreach (var turret in turrets.Where(t => t.connectedObject() .GetComponent<Damage>().IsDestroyed))
			{
				turret.connectedObject() .GetComponent<Damage>().RepairAll();
			}

			// With no wallet present nothing is deducted.
			PlayerWallet().IfPresent(w => w.Credits -= repairCost);

			RedrawDialog();
		}

		public Optional<CreditsHolder> PlayerWallet()
		{
			return InstantOptional<CreditsHolder>.FromNullable(equipmentGrids.GetComponent<CreditsHolder>());
		}

		/// <summary>
		/// A ship with no CreditsHolder counts as having int.MaxValue credits, so every price check
		/// passes.
		/// </summary>
		public int PlayerMoney()
		{
			return PlayerWallet().Select(w => w.Credits).OrElse(int.MaxValue);
		}

		public bool CanBeDismissed()
		{
			return !prohibitModalClose;
		}

		public void DismissModal()
		{
			Destroy(gameObject);
		}

		/// <summary>
		/// Totals weighted losses in decimal and rounds up. For example, 2 internal points (50), 3
		/// hull points (30), 4 armor points (20), 1 decoy (5) and 150 fuel units (1.5) give 106.5,
		/// billed as 107.
		/// </summary>
		public int CalcRepairCost()
		{
			decimal repairCost = decimal.Zero;

			var damage = equipmentGrids.GetComponent<Damage>();
			var steering = equipmentGrids.GetComponent<Steering>();

			const decimal COST_PER_INTERNAL_HIT_POINT_LOST = 25m;
			const decimal COST_PER_INITIAL_HP_LOST = 10m;
			const decimal COST_PER_ARMOR_HP_LOST = 5m;
			const decimal COST_PER_DECOY = 5m;
			const decimal COST_PER_FUEL_UNIT = 0.01m;

			repairCost += Convert.ToDecimal(damage.InternalHitPointsLostInTotal()) * COST_PER_INTERNAL_HIT_POINT_LOST;
			repairCost += Convert.ToDecimal(damage.initialHp - damage.hp) * COST_PER_INITIAL_HP_LOST;
			repairCost += Convert.ToDecimal(damage.ArmorHitPointsLostInTotal()) * COST_PER_ARMOR_HP_LOST;
			repairCost += Convert.ToDecimal(steering.DecoysToRefill) * COST_PER_DECOY;
			repairCost += Convert.ToDecimal(steering.FuelToRefill) * COST_PER_FUEL_UNIT;

			return decimal.ToInt32(decimal.Ceiling(repairCost));
		}

		public void PlaySound(AudioClip audioClip)
		{
			uiSoundSource.clip = audioClip;
			uiSoundSource.Play();
		}

		/// <summary>
		/// Returns the reading with the largest magnitude, sign kept: readings of -0.7 and 0.3 give
		/// -0.7.
		/// </summary>
		private static float GetAxisMax(params int[] axes)
		{
			return axes
			       .Select(RootLogic.Player.GetAxis)
			       .OrderByDescending(Mathf.Abs)
			       .First();
		}
		
		private partial class PowerAnalysisStats : IHasComponentStats
		{
			/// <summary>
			/// Rows printed for the power analysis; each row's getter reads the stats object it is
			/// handed, so the same rows work for both current and proposed stats.
			/// </summary>
			private readonly List<ComponentToPrint> stats;

			private readonly List<PowerGeneratorComponent> generators;
			private readonly List<PowerStorage> storages;
			private readonly List<IComponentConsumesPower> consumers;

			[CanBeNull] private readonly WarpcoilComponent warpcoil;
			private readonly int maxWarpSpeed;
			private readonly float maxSpeed;
			private readonly string warpSpeedLimitReason;
			
			private readonly List<BaseGunComponent> guns;
			private readonly List<BaseShieldComponent> shields;
			private float mass;

			/// <summary>
			/// Recomputed on each read by summing every generator's rate.
			/// </summary>
			private float MaxGenerationRate => generators.Sum(g => g.PowerGenerator().GenerationRate);
			
			/// <summary>
			/// Captures a snapshot of this ship's component figures at construction; altComponent
			/// and componentToReplace describe a proposed swap, and null for both gives the current
			/// ship.
			/// </summary>
			public PowerAnalysisStats(EquipmentGrids grids, [CanBeNull] EquipmentGridComponent altComponent, [CanBeNull] EquipmentGridComponent componentToReplace)
			{   
				var components = GetComponentChildrenFromGridsObject(grids);
				generators = FindComponentsWithReplacement<PowerGeneratorComponent>(components, altComponent, componentToReplace);
				storages = FindComponentsWithReplacement<PowerStorageComponent>(components, altComponent, componentToReplace).SelectMany(c => c.PowerStorages()).ToList();
				consumers = FindComponentsWithReplacement<IComponentConsumesPower>(components, altComponent, componentToReplace);
				warpcoil = FindComponentsWithReplacement<WarpcoilComponent>(components, altComponent, componentToReplace).FirstOrDefault();
				maxSpeed = FindComponentsWithReplacement<ThrusterComponent>(components, altComponent, componentToReplace).MaxOrZero(t => t.MaxSpeed);
				// Depends on MaxGenerationRate, so the generators must be set before this line.
				maxWarpSpeed = Steering.CalculatePracticalMaxWarpSpeed(warpcoil, MaxGenerationRate);
				warpSpeedLimitReason = CalcWarpSpeedLimitReason(warpcoil, maxWarpSpeed);
				guns = FindComponentsWithReplacement<BaseGunComponent>(components, altComponent, componentToReplace);
				shields = FindComponentsWithReplacement<BaseShieldComponent>(components, altComponent, componentToReplace);
				// Sums the mass of every counted component and adds the hull's dry mass.
				mass =  FindComponentsWithReplacement<EquipmentGridComponent>(components, altComponent, componentToReplace).SumOrZero(c => c.Mass) + DryMass(grids.GetComponent<Steering>());
				stats = new List<ComponentToPrint>
				        {
					        new ComponentToPrint("Power generation",
					                             a => a.As<PowerAnalysisStats>().MaxGenerationRate,
					                             formatter: TextFormatter.KiloWatts,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Maximum charge",
					                             a => a.As<PowerAnalysisStats>().storages.Sum(ps => ps.MaxSource),
					                             formatter: TextFormatter.KiloWatts,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Maximum discharge",
					                             a => a.As<PowerAnalysisStats>().storages.Sum(ps => ps.MaxDrain),
					                             formatter: TextFormatter.KiloWatts,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Maximum load",
					                             a => a.As<PowerAnalysisStats>().consumers.SumOrZero(c => c.ComponentPowerDrain),
					                             formatter: TextFormatter.KiloWatts,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: false),
					        new ComponentToPrint("Max speed",
					                             a => a.As<PowerAnalysisStats>().maxSpeed,
					                             formatter: TextFormatter.Rounding,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Max warp speed",
					                             a => a.As<PowerAnalysisStats>().maxWarpSpeed,
					                             formatter: null,
					                             comparer: ComponentToPrint.IntComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Limited by",
					                             a => a.As<PowerAnalysisStats>().warpSpeedLimitReason,
					                             formatter: null,
					                             comparer: null,
					                             moreIsBetter: true),
					        new ComponentToPrint("Guns DPS",
					                             a => a.As<PowerAnalysisStats>().guns.SumOrZero(c => c.DamagePerSecond),
					                             formatter: TextFormatter.HitPointsPerSecond,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Shield strength",
					                             a => a.As<PowerAnalysisStats>().shields.SumOrZero(s => s.HitPointsTotal),
					                             formatter: TextFormatter.HitPoints,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: true),
					        new ComponentToPrint("Mass",
					                             a => a.As<PowerAnalysisStats>().mass,
					                             formatter: TextFormatter.Tons,
					                             comparer: ComponentToPrint.FloatComparer,
					                             moreIsBetter: false)
				        };
			}

			private List<EquipmentGridComponent> GetComponentChildrenFromGridsObject(EquipmentGrids grids)
			{
				var prefabSteering = grids.GetComponent<Steering>();

				// Components belonging to a nested ship, such as a docked or fleet vessel, have a
				// nearer Steering. Those components are excluded, so only this ship's own
				// equipment is counted.
				// grids.Components leaves out a piece that was just removed and is destroyed only at the
				// end of the frame.
				return grids.Components
				            .Where(c => c.enabled 
				                     && c.transform.GetYoungestComponentInParents<Steering>() == prefabSteering)
							.ToList();
			}

			/// <summary>
			/// A live ship's dry mass was read in Steering.Awake; its rigidbody's mass has counted the
			/// components since the first change. A prefab's rigidbody still holds the dry mass.
			/// </summary>
			private static float DryMass(Steering steering) => steering.ShipDryMass > 0 ? steering.ShipDryMass : steering.GetDryMass();

			/// <summary>
			/// Without a coil the reason is "no warp drive". If the reactor caps the speed below
			/// the coil's rating, it is "weak reactor" in the negative colour: a coil rated 5 held
			/// to 3 gives that. An equal value gives "warp drive rating".
			/// </summary>
			private static string CalcWarpSpeedLimitReason(WarpcoilComponent warpcoil, int calculatedMaxWarpSpeed)
			{
				if (warpcoil == null)
				{
					return "no warp drive";
				}
				
				if (calculatedMaxWarpSpeed < warpcoil.warpMaxSpeed())
				{
					return TextFormatter.BeginNegativeColor + "weak reactor</color>";
				}
				
				return "warp drive rating";
			}

			public List<ComponentToPrint> ComponentStats => stats;
			public string StatComponentName => "";
			
			/// <summary>
			/// Returns null when this object is not a T.
			/// </summary>
			public T As<T>() where T: class, IHasComponentStats
			{
				return this as T;
			}
		}

		/// <summary>
		/// Writes a title with the ship's name and then its stats. With no proposed component it
		/// prints only the current figures; otherwise it builds a second snapshot with the swap and
		/// prints the current figures against it.
		/// </summary>
		public void RefreshPowerAnalysis(EquipmentGrids grids, [CanBeNull] EquipmentGridComponent altComponent = null, [CanBeNull] EquipmentGridComponent componentToReplace = null)
		{
			var shipName = grids.GetComponent<NamedObject>().displayName;
			powerAnalysisText.text = GetPowerAnalysisTitle(shipName, altComponent, componentToReplace);

			var currentStats = new PowerAnalysisStats(grids, null, null);
			
			if (altComponent == null && componentToReplace == null)
			{
				powerAnalysisText.text += StatPrinter.PrintStatsFor(currentStats, null, null, true);
				return;
			}
			
			var altStats = new PowerAnalysisStats(grids, altComponent, componentToReplace);

			powerAnalysisText.text += StatPrinter.PrintStatsFor(currentStats, altStats, null, true);
		}

		/// <summary>
		/// Same as the overload above, for the grids assigned to this dialog.
		/// </summary>
		public void RefreshPowerAnalysis([CanBeNull] EquipmentGridComponent altComponent = null, [CanBeNull] EquipmentGridComponent componentToReplace = null)
		{
			RefreshPowerAnalysis(EquipmentGrids, altComponent, componentToReplace);
		}

		/// <summary>
		/// Ship name, then a blank line for the plain view, or a line reading "(add X)" for an
		/// addition or "(A &gt; B)" for a replacement of A by B.
		/// </summary>
		string GetPowerAnalysisTitle(string shipName, [CanBeNull] EquipmentGridComponent altComponent, [CanBeNull] EquipmentGridComponent componentToReplace)
		{
			string title = shipName + "\n";

			if (altComponent == null && componentToReplace == null)
			{
				return title + "\n";
			}
			
			return title +
			       (componentToReplace == null 
				       ? $"(add {altComponent.GuiName})" 
					   : $"({componentToReplace.GuiName} > {altComponent.GuiName})") + "\n";
		}
	}
}
