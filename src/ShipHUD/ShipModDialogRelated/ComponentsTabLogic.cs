/*
 * Draws the ship's equipment grids and installed components on the ship image, lists the vendor's
 * components that fit this ship, and handles drag-and-drop for moving, swapping, buying and
 * selling components. Redraw rebuilds the grid rectangles and component images and records them in
 * two lookups; the drag handlers then read those lookups through shipModDialog's shared drag state
 * (DraggedObject, DraggedData, DragOrigin). DragOrigin set to shipImage means DraggedData is an
 * EquipmentGridComponent; DragOrigin set to the vendor container's RectTransform means DraggedData
 * is a VendorItemListItem. While dragging, OnComponentDrag previews a placement computed from
 * cursor position, grid bounds, overlaps and money. EndComponentDrag commits that placement
 * through one of the TryDrop methods and then has the dialog destroy the dragged object and
 * redraw.
 */
using LORVEVEX.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using Debug = UnityEngine.Debug;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
    /// <summary>
    /// Reads Vendor, EquipmentGrids, PlayerMoney, PlayerWallet and shipModDialog from its base tab;
    /// Vendor is null away from a station, and several handlers check for that before use.
    /// </summary>
    public class ComponentsTabLogic : ShipModDialogTab
    {
        // Prefabs.
        [SerializeField] private RectTransform shipGridTemplate;

        /// <summary>
        /// Cloned once per installed component under that component's grid clone; it stays active
        /// only during Redraw, and Redraw's cleanup skips it.
        /// </summary>
        [SerializeField] private RectTransform componentImageTemplate;
        /// <summary>
        /// Cloned once per vendor component that fits the ship; Start deactivates the original so
        /// only clones appear in the list.
        /// </summary>
        [SerializeField] private RectTransform vendorItemTemplate;

        /// <summary>
        /// Its RectTransform has two roles: it is the DragOrigin value for purchases, and it is the
        /// drop target for sales.
        /// </summary>
        [SerializeField] private LayoutGroup vendorComponentContainer;
        /// <summary>
        /// Shown red while dragging a vendor item back over the list, and green or red depending on
        /// the sell price while dragging a ship component over it.
        /// </summary>
        [SerializeField] private Highlight vendorComponentContainerHighlight;
        /// <summary>
        /// Placement preview rectangle; it is reparented into the grid under the cursor so it can
        /// use the same cell coordinates as the components.
        /// </summary>
        [SerializeField] private RectTransform dropExtents;

        /// <summary>
        /// Parent of all grid clones, and also the DragOrigin value that marks a drag as starting
        /// from an installed component.
        /// </summary>
        [SerializeField] private RectTransform shipImage;

        // Options.
        [Header("Sounds")] [SerializeField] private AudioClip pickComponentSound;

        [SerializeField] private AudioClip dropComponentOnGridSound;
        [SerializeField] private AudioClip dropComponentOnListSound;

        // Lookups.
        private readonly Dictionary<Image, EquipmentGridComponent> componentImages =
            new Dictionary<Image, EquipmentGridComponent>();

        /// <summary>
        /// Maps each grid's GuiName to its on-screen clone; Dictionary.Add throws on a repeated
        /// name, so grid GuiNames must be unique.
        /// </summary>
        private readonly Dictionary<string, RectTransform> gridsOnScreen = new Dictionary<string, RectTransform>();

        // Useful state.
        private const float SQUARE_SIZE = 48;
        /// <summary>
        /// One grid cell is SQUARE_SIZE units wide; GRID_BORDER_WIDTH insets each component from
        /// the cell edges (see PositionComponentOnGrid for worked numbers).
        /// </summary>
        private const float GRID_BORDER_WIDTH = 2;

        /// <summary>
        /// Disabled while its component is being dragged, so the component is not drawn twice;
        /// EndComponentDrag enables it again.
        /// </summary>
        private Image componentImageHiddenDuringDrag = null;

        /// <summary>
        /// Hides the original templates so only clones are visible.
        /// </summary>
        private void Start()
        {
            vendorItemTemplate.gameObject.SetActive(false);
            dropExtents.gameObject.SetActive(false);
        }

        /// <summary>
        ///     Called from event handler.
        /// </summary>
        public void OnComponentMouseEnter(Image componentImage)
        {
            // Images cleared out of the lookup by Redraw, or never registered, are ignored.
            if (!this.componentImages.ContainsKey(componentImage)) return;

            var piece = this.componentImages[componentImage];
            // The trade-in stat is added only at a station; with no vendor, flags stays null and
            // the description has no extra stats.
            var flags = this.Vendor == null ? null : this.CreateTradeInValueStatForComponent(piece);

            this.shipModDialog.ShowDescription(piece.Description(additionalStats: flags));
            this.shipModDialog.RefreshPowerAnalysis();
        }

        /// <summary>
        ///     Called from event handler.
        /// </summary>
        public void OnVendorItemMouseEnter(VendorItemListItem listItem)
        {
            // Compares against the first owned component that CanBeComparedTo the vendor item;
            // with none, only the item's own description is shown.
            var piece = this.FindSimilarComponentForComparison(listItem.Component);
            var text = piece == null ? listItem.Component.Description() : piece.Description(listItem.Component);

            this.shipModDialog.ShowDescription(text);
            this.shipModDialog.RefreshPowerAnalysis(listItem.Component, piece);
        }

        /// <summary>
        ///     Called from event handler.
        /// </summary>
        public void BeginShipComponentDrag(Image componentImage)
        {
            if (!this.componentImages.ContainsKey(componentImage)) return;

            // Installed components can be picked up only while a vendor exists, which is also what
            // lets OnComponentDrag query sell prices later without a null check.
            if (this.Vendor == null)
            {
                this.shipModDialog.FailPick("You can only reconfigure ship components at a space station.");
                return;
            }

            var piece = this.componentImages[componentImage];

            this.shipModDialog.PlaySound(this.pickComponentSound);

            // Positions the drag visual with a zero offset so it has the footprint of
            // piece.GridSpan; DragOrigin is set afterwards because every later handler branches on
            // it.
            this.shipModDialog.BeginObjectDrag(componentImage.sprite, piece);
            PositionComponentOnGrid(this.shipModDialog.DraggedObject, Vector2.zero, piece.GridSpan);
            this.shipModDialog.DragOrigin = this.shipImage;

            componentImage.enabled = false; // Hide it, because there can be only one of it.
            this.componentImageHiddenDuringDrag = componentImage;
        }

        /// <summary>
        ///     Called from event handler.
        /// </summary>
        public void OnComponentDrag(BaseEventData eventData)
        {
            // Nothing happens unless a drag was started by one of the Begin methods.
            if (this.shipModDialog.DraggedObject == null) return;
            
            // Resolves to the installed component or to the vendor item's component, depending on
            // DragOrigin.
            var grid = this.GetGridComponentFromDragData();
            this.shipModDialog.OnObjectDrag(grid.GridSpan);

            // There are three cases: the cursor is over the ship (placement preview), a vendor
            // item is over its own list (nothing to do, shown red), or a ship component is over
            // the list (sell preview).
            if (this.GetComponentDropTarget() == this.shipImage)
            {
                this.DragComponentOverShipImage(grid);
                this.vendorComponentContainerHighlight.HideHighlight();
            }
            else if (this.shipModDialog.DragOrigin == this.vendorComponentContainer.GetComponent<RectTransform>())
            {
                this.vendorComponentContainerHighlight.ShowHighlight(isPositive: false);
                this.shipModDialog.ComponentDescriptionText.text = "";
            }
            else
            {
                // Drags that start on the ship image reach this branch; BeginShipComponentDrag
                // starts those only when Vendor is set.
                var price = this.Vendor.GetPriceFor(grid);

                if (!price.HasValue)
                {
                    this.shipModDialog.ComponentDescriptionText.text = "Cannot sell this component here.";
                    this.vendorComponentContainerHighlight.ShowHighlight(isPositive: false);
                }
                else
                {
                    this.shipModDialog.ComponentDescriptionText.text = "Sell for " + TextFormatter.FormatPriceValue(price.Value);
                    this.vendorComponentContainerHighlight.ShowHighlight();
                }
            }
        }

        /// <summary>
        ///     Called from event handler.
        /// </summary>
        public void EndComponentDrag(BaseEventData eventData)
        {
            // Cleanup everything.
            this.vendorComponentContainerHighlight.HideHighlight();

            // The hidden image is restored before the early return below, so it reappears even
            // when no drop is processed.
            if (this.componentImageHiddenDuringDrag != null)
            {
                this.componentImageHiddenDuringDrag.enabled = true;
                this.componentImageHiddenDuringDrag = null;
            }

            if (this.shipModDialog.DraggedData == null)
                return; // It's believed this is possible when a component is picked and dropped without moving mouse.

            // Try dropping object.
            if (this.shipModDialog.DragOrigin != this.shipImage)
                this.TryDropComponentDraggedFromVendor();
            else
                this.TryDropComponentDraggedFromShipImage();

            // Runs after either drop attempt, whether it succeeded or failed; the redraw rebuilds
            // images from the updated EquipmentGrids.
            this.dropExtents.gameObject.SetActive(false);
            this.shipModDialog.DestroyDraggedObjectAndRedraw();
        }

        /// <summary>
        ///     Called from event handler.
        /// </summary>
        public void BeginVendorComponentDrag(VendorItemListItem itemListItem)
        {
            // CanAffordOnlyWithTradeIn is allowed through; the same message is also shown when the
            // vendor is disabled by hostiles.
            if (CanAffordToBuy(itemListItem) == Affordability.CannotAfford || this.shipModDialog.IsVendorDisabledDueToHostiles)
            {
                this.shipModDialog.FailPick("You can't afford this.");
                return;
            }

            this.shipModDialog.PlaySound(this.pickComponentSound);

            // DraggedData is the list item itself, not its component, so the list price can be
            // read on drop.
            this.shipModDialog.BeginObjectDrag(itemListItem.Component.Icon, itemListItem);
            PositionComponentOnGrid(this.shipModDialog.DraggedObject, Vector2.zero, itemListItem.Component.GridSpan);
            this.shipModDialog.DragOrigin = this.vendorComponentContainer.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Rebuilds everything from EquipmentGrids: it destroys the old grid clones, instantiates
        /// one grid per EquipmentGrid and one image per component, then rebuilds the vendor list.
        /// </summary>
        public override void Redraw()
        {
            // Cleanup.
            this.dropExtents.transform.parent = this.transform;
            // The preview is moved out of any grid clone first, because the destroy loop below
            // removes grid clones together with their children.
            this.dropExtents.gameObject.SetActive(false);

            // Only direct children of shipImage are destroyed, which means the grid clones (with
            // the component images inside them), and never the two templates; ToList snapshots the
            // children before any Destroy call.
            foreach (Transform child in this.shipImage.GetComponentsInChildren<Transform>().Where(
                                t => t.parent == this.shipImage &&
                                     t != this.componentImageTemplate && t != this.shipGridTemplate
                            ).ToList())
                Destroy(child.gameObject);

            this.componentImages.Clear();

            // Redraw
            var gridOverlayData = this.EquipmentGrids.GetComponent<DamageOverlayData>();

            // Clears the sprite when the grids have no DamageOverlayData.
            this.shipImage.GetComponent<Image>().sprite = gridOverlayData == null ? null : gridOverlayData.VehicleImageSprite;

            // The templates are activated so their clones start active; they are deactivated again
            // once cloning is done.
            this.componentImageTemplate.gameObject.SetActive(true);
            this.shipGridTemplate.gameObject.SetActive(true);

            this.gridsOnScreen.Clear();

            foreach (var grid in this.EquipmentGrids.Grids)
            {
                var newGrid = Instantiate(this.shipGridTemplate, this.shipImage);
                newGrid.name = grid.GuiName;

                // Places the grid at its GUI offset with a size of Dimensions × SQUARE_SIZE, plus
                // one border width.
                PositionGridOnCanvas(newGrid, grid.GuiGridOffset, grid.Dimensions);

                var text = newGrid.GetComponentInChildren<Text>();

                text.text = grid.GuiName;

                // Needed to ensure text is not offseted when
                // the grid is in a layout group
                LayoutRebuilder.ForceRebuildLayoutImmediate(text.GetComponent<RectTransform>());
                LayoutRebuilder.ForceRebuildLayoutImmediate(text.transform.parent.GetComponent<RectTransform>());

                // Component images below are parented by looking up this name.
                this.gridsOnScreen.Add(grid.GuiName, newGrid);
            }

            foreach (var piece in this.EquipmentGrids.Components)
            {
                // A component whose GridName matches no grid is logged and gets no image, so it
                // cannot be hovered or dragged.
                if (!this.gridsOnScreen.ContainsKey(piece.GridName))
                {
                    Debug.LogError($"Component {piece.name} is placed in non-existent grid {piece.GridName}");
                    continue;
                }

                var gridTransform = this.gridsOnScreen[piece.GridName];
                var newComponentImage = Instantiate(this.componentImageTemplate, gridTransform);

                // GridPosition and GridSpan are in cells; PositionComponentOnGrid converts them to
                // canvas units inside the grid clone.
                PositionComponentOnGrid(newComponentImage, piece.GridPosition, piece.GridSpan);

                var img = newComponentImage.GetComponent<Image>();

                // The name encodes GUI name and cell position so instances are easy to tell apart
                // in the hierarchy.
                img.name = $"{piece.GuiName}@{piece.GridPosition.x},{piece.GridPosition.y}";
                img.sprite = piece.Icon;

                // Registering the image is what allows hover, drag and submit handlers to resolve
                // it back to its component.
                this.componentImages.Add(img, piece);
            }

            this.shipGridTemplate.gameObject.SetActive(false);
            this.componentImageTemplate.gameObject.SetActive(false);

            // The vendor list is rebuilt on every redraw so the affordability marks reflect the
            // money after each trade.
            this.RedrawVendorItems();
        }

        public void VendorComponentSubmit(VendorItemListItem itemListItem)
        {
            this.shipModDialog.ObjectSubmit(() => this.BeginVendorComponentDrag(itemListItem));
        }

        /// <summary>
        /// Full price in hand means CanAfford; otherwise the sale value of the costliest comparable
        /// owned part is counted. For example, with 100 credits and a price of 300, a trade-in
        /// worth 250 gives 350 ≥ 300, so CanAffordOnlyWithTradeIn; a trade-in worth 150 gives 250
        /// &lt; 300, so CannotAfford.
        /// </summary>
        private Affordability CanAffordToBuyWithTradeIn(EquipmentGridComponent component, int price)
        {
            if (this.PlayerMoney >= price) return Affordability.CanAfford;

            var trickable = this.FindTheMostExpensiveReplacementComponent(component);

            return (this.Vendor.GetPriceFor(trickable).OrElse(0) + this.PlayerMoney < price)
                ? Affordability.CannotAfford
                : Affordability.CanAffordOnlyWithTradeIn;
        }

        /// <summary>
        /// Handles an installed component dropped either onto the ship, where it is moved or
        /// swapped at no cost, or onto the vendor list, where it is sold.
        /// </summary>
        private bool TryDropComponentDraggedFromShipImage()
        {
            if (this.GetComponentDropTarget() == this.shipImage)
            {
                // Dropping onto placeholder tile is treated the same way as dropping onto the ship image.

                // Picked up component that is still being dragged.
                var draggedComponent = this.GetGridComponentFromDragData();

                // Calculate what this component can replace.
                var dropInfo = this.GetComponentDropInfoInShipGrid(draggedComponent, price: 0);

                // Price 0 is passed because moving owned parts costs nothing; the vendor-hostile
                // check blocks moves as well as trades.
                if (!dropInfo.CanDrop || !dropInfo.Grid.HasValue || this.shipModDialog.IsVendorDisabledDueToHostiles)
                {
                    this.shipModDialog.FailDrop("You can't drop this here.");
                    return false;
                }

                // True when the target grid differs from the component's current grid; only then
                // are the components taken out of EquipmentGrids and added back around the change.
                var existsInGrid = draggedComponent.GridName != dropInfo.Grid.Value.GuiName;

                if (dropInfo.ReplacesComponent != null)
                {
                    // Note: We need to remove the replaced component first because the replace target can equal the dragged piece.
                    //       If removing dragged piece first, we would not find the replace target.
                    //       But also we do not want to remove pieces unnecessarily.
                    if (existsInGrid)
                        this.EquipmentGrids.RemoveComponent(dropInfo.ReplacesComponent);
                }

                if (existsInGrid)
                    this.EquipmentGrids.RemoveComponent(draggedComponent);

                // The old slot is captured before DropInGrid so that a replaced component can be
                // put there, which turns the drop into a swap. For example, A at (0,0) dropped
                // onto B at (2,0) leaves A at (2,0) and B at (0,0).
                var originalPosition = draggedComponent.GridPosition;
                var originalGrid = draggedComponent.GridName;

                draggedComponent.DropInGrid(dropInfo.Grid.Value.GuiName, dropInfo.DropExtent.position);

                if (dropInfo.ReplacesComponent != null)
                {
                    dropInfo.ReplacesComponent.DropInGrid(originalGrid, originalPosition);

                    // But I don't want to remove unnecessarily, hence this if.
                    if (existsInGrid) this.EquipmentGrids.AddComponent(dropInfo.ReplacesComponent);
                }

                if (existsInGrid)
                    this.EquipmentGrids.AddComponent(draggedComponent);

                // Reaching this point means the move succeeded.
                this.shipModDialog.PlaySound(this.dropComponentOnGridSound);
                return true;
            }

            // If dragging over vendor container, then we are trying to sell this component.
            var grid = this.GetGridComponentFromDragData();
            // A null price means this vendor does not buy the component, and nothing is changed.
            var sellingPrice = this.Vendor.GetPriceFor(grid);

            if (!sellingPrice.HasValue)
            {
                this.shipModDialog.FailDrop("You can't sell this here.");
                return false;
            }

            // Success.
            this.EquipmentGrids.RemoveComponent(grid);
            this.PlayerWallet.IfPresent(pw => pw.Credits += sellingPrice.Value);
            this.shipModDialog.PlaySound(this.dropComponentOnListSound);

            return true;
        }

        // Vendor(s).
        private void RedrawVendorItems()
        {
            // Clears the previous list clones before repopulating it.
            ShipModDialog.ClearList(this.vendorComponentContainer, this.vendorItemTemplate);

            if (this.Vendor != null)
                foreach (var soldGood in this.Vendor.SoldComponents)
                {
                    var component = soldGood.Prefab.GetComponent<EquipmentGridComponent>();

                    // Components that cannot fit this ship's EquipmentClass are not offered at
                    // all.
                    if (!component.CanFit(this.EquipmentGrids.EquipmentClass)) continue;

                    var itemListItem = Instantiate(this.vendorItemTemplate, this.vendorComponentContainer.transform);

                    itemListItem.gameObject.SetActive(true);
                    // Each item is marked with trade-in-aware affordability, so items affordable
                    // only by replacing a part can be shown differently.
                    itemListItem.GetComponent<VendorItemListItem>()
                                .Initialize(soldGood, this.CanAffordToBuyWithTradeIn(component, soldGood.Price));
                }
        }

        #region Trade Handler

        public void GridComponentSubmit(Image componentImage)
        {
            this.shipModDialog.ObjectSubmit(() => this.BeginShipComponentDrag(componentImage));
        }

        /// <summary>
        /// Handles a vendor item dropped onto the ship: it places the component, credits the sale
        /// value of any part it replaces, and then charges the list price.
        /// </summary>
        private bool TryDropComponentDraggedFromVendor()
        {
            // Dropping a purchase back onto its own list is a cancel, so FailDrop gets an empty
            // message.
            if (this.GetComponentDropTarget() == this.vendorComponentContainer.GetComponent<RectTransform>())
            {
                this.shipModDialog.FailDrop("");
                return false; // Fail silently.
            }

            var listItem = this.GetComponentListItemFromDragData();
            var component = listItem.Component;

            // This method is called only when DragOrigin is not the ship image, so the list price
            // is the one used.
            var dropInfo = this.GetComponentDropInfoInShipGrid(component, this.shipModDialog.DragOrigin == this.shipImage ? 0 : listItem.Price);

            if (!dropInfo.CanDrop || !dropInfo.Grid.HasValue || this.shipModDialog.IsVendorDisabledDueToHostiles)
            {
                this.shipModDialog.FailDrop("You can't drop this here.");
                return false;
            }

            // Replace component if any.
            component.GridPosition = dropInfo.DropExtent.position;
            component.DropInGrid(dropInfo.Grid.Value.GuiName, dropInfo.DropExtent.position);

            if (dropInfo.ReplacesComponent != null)
            {
                // Worked example: with 100 credits, a price of 300 and a replaced part worth 250,
                // the credit gives 350 and the later charge leaves 50; CanAffordToDrop already
                // required 100 + 250 ≥ 300.
                this.EquipmentGrids.RemoveComponent(dropInfo.ReplacesComponent);

                // Give component replaced back, what was deducted from player money.
                this.Vendor.GetPriceFor(dropInfo.ReplacesComponent).IfPresent(price =>
                {
                    this.PlayerWallet.IfPresent(w => w.Credits += price);
                });
            }

            // Done.
            this.EquipmentGrids.AddComponent(component);

            // At this point we are guaranteed to have required funds.
            this.PlayerWallet.IfPresent(w => w.Credits = w.Credits - listItem.Price);

            // Reaching this point means the purchase succeeded.
            this.shipModDialog.PlaySound(this.dropComponentOnGridSound);
            return true;
        }

        #endregion

        #region Drop Handler

        /// <summary>
        /// Updates the preview rectangle, the description and the power analysis as a component is
        /// dragged over the ship.
        /// </summary>
        private void DragComponentOverShipImage(EquipmentGridComponent draggedGridComponent)
        {
            var dropInfo = this.ComponentDropInfoInShipGrid(draggedGridComponent);

            // With a grid under the cursor, the preview is parented to that grid so cell
            // coordinates map directly onto it, then colored green or red by CanDrop.
            if (dropInfo.Grid.HasValue)
            {
                // Compute offset of the grid to be dropped in from the ship image.
                this.dropExtents.parent = this.gridsOnScreen.Where(e => e.Key == dropInfo.Grid.Value.GuiName).Select(e => e.Value).First();
                
                // Compute extent of the component to be dropped.
                this.dropExtents.GetComponent<Image>().color = dropInfo.CanDrop ? Color.green : Color.red;
                // Sized from the chosen candidate, which can sit at a different cell from the raw
                // cursor cell.
                PositionComponentOnGrid(this.dropExtents, dropInfo.DropExtent.min, dropInfo.DropExtent.size);
                this.dropExtents.gameObject.SetActive(true);

                // When the drop would replace a part, the replaced part is described against the
                // dragged one, along with its trade-in value.
                this.shipModDialog.ComponentDescriptionText.text = dropInfo.ReplacesComponent != null
                                                       ? dropInfo.ReplacesComponent.Description(draggedGridComponent,
                                                           additionalStats: this.CreateTradeInValueStatForComponent(dropInfo.ReplacesComponent))
                                                       : "";

                this.shipModDialog.RefreshPowerAnalysis(draggedGridComponent, dropInfo.ReplacesComponent);
            }
            else
            {
                // Leaving the preview under a grid clone would let Redraw's cleanup destroy it
                // together with the grid.
                this.dropExtents.parent = this.transform;
                this.dropExtents.gameObject.SetActive(false);

                this.shipModDialog.ComponentDescriptionText.text = "";

                this.shipModDialog.RefreshPowerAnalysis();
            }
        }

        /// <summary>
        /// Ship drags are evaluated at price 0; vendor drags are evaluated at the list price.
        /// </summary>
        private ComponentDropInfo ComponentDropInfoInShipGrid(EquipmentGridComponent draggedGridComponent)
            => this.GetComponentDropInfoInShipGrid(
                        draggedGridComponent,
                        this.shipModDialog.DragOrigin == this.shipImage ? 0 : this.GetComponentListItemFromDragData().Price);

        /// <summary>
        /// Picks the best placement near the cursor. It finds the grid under the cursor, rejects
        /// incompatible component types, lists candidate cells, marks unaffordable ones, and
        /// returns the nearest droppable candidate.
        /// </summary>
        private ComponentDropInfo GetComponentDropInfoInShipGrid(EquipmentGridComponent component, int price)
        {
            // Convert to ship image(!) space.
            var dropOffset = this.shipModDialog.GetDropPosition();

            // Bootleg collision detection - find grid under cursor.
            var colliding = this.FindGridUnderCursor(dropOffset, component.GridSpan);

            // The cursor is over no grid.
            if (colliding == null)
                return ComponentDropInfo.CannotDropInfo;

            var grid = colliding.Grid;
            var dropExtent = colliding.DropExtent;

            // Cell-space bounds of the grid, starting at (0,0).
            var gridExtent = new RectInt(Vector2Int.zero, grid.Dimensions);

            // Detected a candidate to drop in but the grid is not compatible with this component?
            if (!grid.CompatibleComponents.Contains(component.ComponentType))
            {
                // RectInt.max is exclusive, so max − one is the last covered cell. For a 4×3 grid
                // and a 2×1 span at (3,0), max − one is (4,0), which lies outside, so no red
                // preview is shown; if it fits, a red preview is shown.
                return gridExtent.Contains(dropExtent.max - Vector2Int.one)
                           ? new ComponentDropInfo(dropExtent, grid, canDrop: false, replacesComponent: null)
                           : ComponentDropInfo.CannotDropInfo;
            }

            // Lean towards dropping as close as possible to the mouse cursor.

            // Generate all possible drop placements to compare how far they are from grid extent.

            var alternativeDropInfos = this.CollectDropInfos(component, grid, gridExtent, dropExtent);

            // Unaffordable candidates stay in the list but are marked undroppable. The sort then
            // puts droppable candidates first (true before false in a descending order) and the
            // closest centers to the cursor footprint next; an empty list yields CannotDropInfo.
            alternativeDropInfos.ForEach(dropInfo =>
            {
                if (!this.CanAffordToDrop(dropInfo, price))
                    dropInfo.CanDrop = false;
            });

            // Pick the drop info that is closest to the grid extent, takes into account unaffordable drops.

            return alternativeDropInfos.OrderByDescending(di => di.CanDrop).ThenBy(di => Vector2.Distance(di.DropExtent.center, dropExtent.center))
                                       .FirstOrElse(ComponentDropInfo.CannotDropInfo);
        }

        /// <summary>
        /// Tries every candidate origin and classifies it as free, replacing, or blocked.
        /// </summary>
        private List<ComponentDropInfo> CollectDropInfos(EquipmentGridComponent component, EquipmentGrid grid, RectInt gridExtent, RectInt? dropExtent = null)
        {
            // With a cursor extent, candidates run from (0,0) up to and including the cursor cell;
            // without one, they cover the whole grid. For a cursor cell of (2,1), x runs 0–2 and y
            // runs 0–1, giving six origins.
            var lastPosition = dropExtent.HasValue ? dropExtent.Value.position + Vector2Int.one : gridExtent.max;
            var positionCountWithinExtent = new RectInt(Vector2Int.zero, lastPosition).allPositionsWithin;

            var alternativeDropInfos = new List<ComponentDropInfo>();

            foreach (var pos in positionCountWithinExtent)
            {
                // The candidate's footprint is the component's span at this origin; the next check
                // drops any footprint that leaves the grid.
                var dropPositionToTry = new RectInt(pos, component.GridSpan);

                // Can drop if in bounds for all position cells.
                if (!gridExtent.Contains(dropPositionToTry.max - Vector2Int.one)) continue;

                // Lookup grid components to find any what will be overlapped by this component and which at the same time are inside the grid.
                var collidingComponents = this.EquipmentGrids.Components.Where(c => c.GridName == grid.GuiName).ToList()
                                              .Where(c => ComponentIntersectsDropPosition(c, dropPositionToTry))
                                              .ToList();

                // Footprints are classified by how many components in this same grid they overlap.
                if (collidingComponents.Count == 0) // Empty area.
                {
                    alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: true,
                                                                   replacesComponent: null));
                }
                else if (collidingComponents.Count == 1) // Alternative drop by replacing a component.
                {
                    // For a move, overlapping only itself is a plain move; an equal-span neighbor
                    // is swapped; any other single overlap is blocked.
                    if (this.shipModDialog.DragOrigin == this.shipImage)
                    {
                        if (collidingComponents[0] == component)
                            alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: true,
                                                                           replacesComponent: null));
                        else if (collidingComponents[0].GridSpan == component.GridSpan)
                            alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: true,
                                                                           replacesComponent: collidingComponents[0]));
                        else
                            alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: false,
                                                                           replacesComponent: null));
                    }
                    else if (collidingComponents[0].IsSameAs(component))
                        alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: false,
                                                                       replacesComponent: null));
                    else
                        alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: true,
                                                                       replacesComponent: collidingComponents[0]));
                }
                else
                    alternativeDropInfos.Add(new ComponentDropInfo(dropPositionToTry, grid, canDrop: false,
                                                                   replacesComponent: null));
            }

            return alternativeDropInfos;
        }

        /// <summary>
        /// The full price in hand is enough; otherwise only a placement that replaces a part can be
        /// afforded, using that part's sale value (or 0 if unsellable). For example, 100 + 250 ≥
        /// 300 passes, while 100 + 150 fails.
        /// </summary>
        private bool CanAffordToDrop(ComponentDropInfo dropInfo, int price)
        {
            if (price <= this.PlayerMoney) return true;

            if (dropInfo.ReplacesComponent == null) return false;

            return this.PlayerMoney + this.Vendor.GetPriceFor(dropInfo.ReplacesComponent).OrElse(0) >= price;
        }

        private bool ComponentIntersectsDropPosition(EquipmentGridComponent component, RectInt dropPosition)
        {
            // The existing component's footprint in cells, for the overlap test.
            var componentExtent = new RectInt(component.GridPosition, component.GridSpan);

            return ShipModDialog.RectsIntersect(dropPosition, componentExtent);
        }

        [CanBeNull]
        private GridWithExtent FindGridUnderCursor(Vector2 dropPosition, Vector2Int gridSpan)
        {
            // Returns the first grid, in dictionary enumeration order, whose local rect contains
            // the adjusted point.
            foreach (var namedGrid in this.gridsOnScreen)
            {
                // The point is moved into this grid's local space, then shifted back by a quarter
                // of the footprint per axis, for example 2 × 48 / 4 = 24 units for a span of 2.
                var x = namedGrid.Value.InverseTransformPoint(Vector3.zero).x + dropPosition.x - gridSpan.x * SQUARE_SIZE / 4;
                var y = namedGrid.Value.InverseTransformPoint(Vector3.zero).y + dropPosition.y - gridSpan.y * SQUARE_SIZE / 4;

                // Points with negative local coordinates or beyond the rect's max are not on this
                // grid.
                if (x < 0 || x > namedGrid.Value.rect.xMax || y < 0 || y > namedGrid.Value.rect.yMax) continue;

                // Flooring converts units to the cell under the point; for example x = 100 gives
                // cell 2 (100 / 48 = 2.08).
                var dropExtent = new RectInt(new Vector2Int(Mathf.FloorToInt(x / SQUARE_SIZE), Mathf.FloorToInt(y / SQUARE_SIZE)), gridSpan);

                return new GridWithExtent
                {
                    Grid = this.EquipmentGrids.Grids.First(g => g.GuiName == namedGrid.Key),
                    DropExtent = dropExtent
                };
            }

            // Null means no grid is under the cursor; the caller turns that into CannotDropInfo.
            return null;
        }

        #endregion


        /// <summary>
        /// Both the stat value and its formatter ignore their arguments and return the vendor price
        /// captured here.
        /// </summary>
        private ComponentToPrint[] CreateTradeInValueStatForComponent(EquipmentGridComponent component)
            => this.Vendor.GetPriceFor(component)
                   .Select(price => new ComponentToPrint(
                               "Trade-in value",
                               eq => price,
                               formatter: ignored => TextFormatter.FormatPriceValue(price)
                           ))
                   .ToSingleArray();

        /// <summary>
        /// Anchors at (0,0) make the offsets positions from the parent's bottom-left corner. For
        /// offset (1,2) and span (2,1), offsetMin is (50,98) and offsetMax is (144,144), a 94×46
        /// rectangle inset by the border width.
        /// </summary>
        private static void PositionComponentOnGrid(RectTransform component, Vector2 offset, Vector2 dimensions)
        {
            component.anchorMin = component.anchorMax = Vector2.zero;

            component.offsetMin = new Vector2(SQUARE_SIZE * offset.x + GRID_BORDER_WIDTH, SQUARE_SIZE * offset.y + GRID_BORDER_WIDTH);
            component.offsetMax = component.offsetMin + new Vector2(SQUARE_SIZE * dimensions.x - GRID_BORDER_WIDTH, SQUARE_SIZE * dimensions.y - GRID_BORDER_WIDTH);
        }

        /// <summary>
        /// The cast is chosen by DragOrigin; a mismatched type yields null.
        /// </summary>
        private EquipmentGridComponent GetGridComponentFromDragData()
        {
            return (this.shipModDialog.DragOrigin == this.shipImage)
                       ? this.shipModDialog.DraggedData as EquipmentGridComponent
                       : this.GetComponentListItemFromDragData().Component;
        }

        /// <summary>
        /// Only the x coordinate is passed, so the container test depends on horizontal position
        /// alone.
        /// </summary>
        private RectTransform GetComponentDropTarget()
        {
            // Check if inside tradein box.
            return (this.shipModDialog.IsPositionOverContainer(this.vendorComponentContainer,
                                                               this.shipModDialog.GetDropPosition().x))
                       ? this.vendorComponentContainer.GetComponent<RectTransform>()
                       : this.shipImage;
        }

        private Affordability CanAffordToBuy(VendorItemListItem listItem)
        {
            return this.CanAffordToBuyWithTradeIn(listItem.Component, listItem.Price);
        }

        /// <summary>
        /// For offset (10,20) and 4×3 cells, the grid spans (10,20) to (204,166): the cells plus
        /// one border width.
        /// </summary>
        private static void PositionGridOnCanvas(RectTransform grid, Vector2 gridOffset, Vector2 gridDimensions)
        {
            grid.anchorMin = grid.anchorMax = Vector2.zero;

            grid.offsetMin = gridOffset;
            grid.offsetMax = new Vector2(gridOffset.x + SQUARE_SIZE * gridDimensions.x + GRID_BORDER_WIDTH, gridOffset.y + SQUARE_SIZE * gridDimensions.y + GRID_BORDER_WIDTH);
        }

        /// <summary>
        /// Returns null when a ship component is being dragged.
        /// </summary>
        private VendorItemListItem GetComponentListItemFromDragData()
        {
            return this.shipModDialog.DraggedData as VendorItemListItem;
        }

        /// <summary>
        ///     Find the most expensive equipment component that can be replaced by the component given as an argument.
        /// </summary>
        [CanBeNull]
        private EquipmentGridComponent FindTheMostExpensiveReplacementComponent(EquipmentGridComponent component)
        {
            // A missing price counts as 0; OrderByDescending is stable, so ties keep the order of
            // EquipmentGrids.Components; returns null with no comparable part.
            return
                this.EquipmentGrids.Components.Where(c => c.CanBeComparedTo(component))
                    .OrderByDescending(c => this.Vendor.GetPriceFor(c).OrElse(0))
                    .FirstOrDefault();
        }

        /// <summary>
        ///     Find similar component as the one given as an argument that the player has. I.e. CanBeComparedTo.
        /// </summary>
        [CanBeNull]
        private EquipmentGridComponent FindSimilarComponentForComparison(EquipmentGridComponent component)
        {
            // Takes the first match in EquipmentGrids.Components order, not the best match.
            return
                this.EquipmentGrids.Components.FirstOrDefault(component.CanBeComparedTo);
        }

        /// <summary>
        /// Pairs the grid found under the cursor with the cell footprint the component would occupy
        /// there.
        /// </summary>
        private class GridWithExtent
        {
            /// <summary>
            ///     Grid found under drop position.
            /// </summary>
            [NotNull]
            public EquipmentGrid Grid { get; [UsedImplicitly] set; }

            /// <summary>
            ///     Extent where a component is to be dropped in the <see cref="Grid" />.
            /// </summary>
            public RectInt DropExtent { get; [UsedImplicitly] set; }
        }
    }
}
