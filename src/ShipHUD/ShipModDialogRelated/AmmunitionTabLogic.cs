/*
 * Runs the ammunition tab of the ship modification dialog. It lists the missiles a vendor sells
 * next to the missiles in the ship's missile bay, and moves stock between the two by drag-and-drop
 * or double-click, charging or crediting the player's wallet. A drag starts in
 * BeginVendorCargoItemDrag, which refuses picks when hostiles are near or when money or bay space
 * is short. OnVendorCargoItemDrag then runs while dragging to highlight the target list and set
 * the count from modifier buttons. EndVendorCargoItemDrag buys or sells that count. After every
 * trade the dialog is redrawn, and Redraw rebuilds both lists from clones of one template.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
public class AmmunitionTabLogic : ShipModDialogTab
{
    [SerializeField] private LayoutGroup vendorAmmunitionContainer;
    [SerializeField] private LayoutGroup shipAmmunitionContainer;
    [SerializeField] private RectTransform ammunitionItemTemplate;
    [SerializeField] private Text freeAmmunitionSpaceLabelText;
    [SerializeField] private Text freeAmmunitionSpaceValueText;
    [SerializeField] private Highlight vendorAmmunitionHighlight;
    [SerializeField] private Highlight shipAmmunitionHighlight;

    [Header("Sounds")]
    [SerializeField] private AudioClip pickAmmoSound;
    [SerializeField] private AudioClip dropAmmoSound;

    /// <summary>
    /// Double-click state: the time and the item of the last click, compared by
    /// ClickAmmunitionListItem.
    /// </summary>
    private float cargoItemClickedTime;
    private CargoListItem clickedCargoItem;

    /// <summary>
    /// Recomputed on every access from the steering component in the equipment grids, through its
    /// guns' missile bay, so it follows the current fit.
    /// </summary>
    private LORVEVEX.Utility.Optional<ShipSystems.Inventory.SimpleCargoBay> MissileBay =>
        EquipmentGrids.FindComponent<ShipSystems.Steering>()
            .FlatSelect(s => s.MyGuns)
            .Select(g => g.MissileBay);

    private void Start()
    {
        // The template only serves as the source for clones, so it is hidden;
        // AddAmmunitionItemToList activates each clone.
        ammunitionItemTemplate.gameObject.SetActive(false);
    }

    public void BeginVendorCargoItemDrag(CargoListItem cargoListItem)
    {
        // Checked before the container test, so neither buying nor selling can start while
        // hostiles are near.
        if (IsVendorDisabledDueToHostiles)
        {
            shipModDialog.FailPick("There are enemies nearby.");
            return;
        }

        LayoutGroup containerItemBelongsTo = GetItemContainer(cargoListItem);

        // The money and space checks apply only to picks from the vendor list, which are
        // purchases; picking from the ship list to sell skips them.
        if (containerItemBelongsTo == vendorAmmunitionContainer)
        {
            if (cargoListItem.UnitCost > PlayerMoney)
            {
                shipModDialog.FailPick("You can't afford it.");
                return;
            }

            // Without a bay the free space counts as 0, so any item with positive volume is
            // refused here.
            if (cargoListItem.CargoBayItem.Volume > MissileBay.Select(mb => mb.VolumeFree).OrElse(0))
            {
                shipModDialog.FailPick("Not enough space in missile bay.");
                return;
            }
        }

        PlaySound(pickAmmoSound);
        shipModDialog.BeginObjectDrag(cargoListItem.CargoBayItem.Icon, cargoListItem);
        // The origin is stored so that a drop back onto the same list is recognised and makes no
        // trade.
        shipModDialog.DragOrigin = containerItemBelongsTo.GetComponent<RectTransform>();
    }

    public void VendorCargoItemSubmit(CargoListItem cargoListItem)
    {
        // The submit path passes BeginVendorCargoItemDrag as a callback, so it goes through the
        // same pick checks as a mouse drag.
        shipModDialog.ObjectSubmit(() => BeginVendorCargoItemDrag(cargoListItem));
    }

    public void OnAmmunitionItemMouseEnter(CargoListItem listItem)
    {
        // The stat comparison handles only missiles; other cargo is logged as an error and no
        // description is shown.
        if (!(listItem.CargoBayItem is ShipSystems.Weapons.BaseMissile newMissile))
        {
            Debug.LogError("Only missiles are supported");
            return;
        }

        // This can be null when the bay holds no other missile with the same homing flag; the null
        // is passed on to the stat printer.
        ShipSystems.Weapons.BaseMissile oldMissile = FindExistingMissileOfSameTypeAs(newMissile);
        shipModDialog.ShowDescription(ShipHUD.ComponentStats.StatPrinter.PrintStatsFor(oldMissile, newMissile, null, false));
    }

    public void EndVendorCargoItemDrag([NotNull] BaseEventData eventData)
    {
        // Returns at once when no drag data is set, which is the case after a refused pick.
        if (shipModDialog.DraggedData == null)
            return;

        // The count is clamped again at the release position, so the limits that apply are those
        // of the list where the item is dropped.
        SetDraggedItemCount(shipModDialog.DraggedCount);

        LayoutGroup dropContainer = GetVendorCargoItemDropContainer();

        // A trade needs a positive count, a target list other than the origin, and no hostiles;
        // any other case fails the drop.
        if (shipModDialog.DraggedCount > 0 &&
            dropContainer.GetComponent<RectTransform>() != shipModDialog.DragOrigin &&
            !IsVendorDisabledDueToHostiles)
        {
            PlaySound(dropAmmoSound);

            CargoListItem item = shipModDialog.DraggedData as CargoListItem;
            // The drop target sets the direction. Dropping on the vendor list sells, and anything
            // else buys.
            if (dropContainer == vendorAmmunitionContainer)
            {
                SellMissileToVendor(item, shipModDialog.DraggedCount);
            }
            else
            {
                BuyMissileFromVendor(item, shipModDialog.DraggedCount);
            }
        }
        else
        {
            shipModDialog.FailDrop();
        }

        // This cleanup runs after both a completed and a failed drop.
        Destroy(shipModDialog.DraggedObject.gameObject);
        shipAmmunitionHighlight.HideHighlight();
        vendorAmmunitionHighlight.HideHighlight();
        shipModDialog.DraggedData = null;
        // The whole dialog is redrawn, so its credits and the vendors' prices follow the trade.
        shipModDialog.RedrawDialog();
    }

    public override void Redraw()
    {
        // Both lists are emptied before they are refilled, so entries don't pile up over repeated
        // redraws.
        ShipModDialog.ClearList(shipAmmunitionContainer, ammunitionItemTemplate);
        ShipModDialog.ClearList(vendorAmmunitionContainer, ammunitionItemTemplate);

        if (Vendor != null)
        {
            foreach (OuterSpace.SoldGood soldComponent in Vendor.SoldMissiles)
            {
                // Count and price come from the vendor's sold-good entry, and the affordability
                // flag compares player money with that unit price.
                CargoListItem listItem = AddAmmunitionItemToList(vendorAmmunitionContainer.transform);
                ShipSystems.Inventory.CargoBayItem missile = soldComponent.Prefab.GetComponent<ShipSystems.Inventory.CargoBayItem>();
                listItem.Initialize(
                    missile,
                    soldComponent.Count,
                    soldComponent.Price,
                    CanAffordToBuy(soldComponent));
            }
        }

        MissileBay.IfPresent(mb =>
        {
            foreach (KeyValuePair<ShipSystems.Inventory.CargoBayItem, int> entry in mb.ItemManifest)
            {
                // Only missile entries are listed; other cargo in the bay is skipped.
                if (entry.Key is ShipSystems.Weapons.BaseMissile missile)
                {
                    CargoListItem listItem = AddAmmunitionItemToList(shipAmmunitionContainer.transform);
                    listItem.Initialize(
                        missile,
                        entry.Value,
                        Vendor == null ? 0 : Vendor.GetPriceFor(missile).OrElse(0),
                        OuterSpace.Affordability.CanAfford);
                }
            }

            freeAmmunitionSpaceLabelText.text = "Free space:";
            // Uses one decimal, for example 7.5 free out of 40 total shows as "7.5 / 40.0".
            freeAmmunitionSpaceValueText.text = $"{mb.VolumeFree:N1} / {mb.VolumeTotal:N1}";
        });

        MissileBay.IfNotPresent(() =>
        {
            freeAmmunitionSpaceLabelText.text = "Ship has no missile bay.";
            freeAmmunitionSpaceValueText.text = "";
        });
    }

    public void OnVendorCargoItemDrag([NotNull] BaseEventData eventData)
    {
        if (shipModDialog.DraggedObject == null)
            return;

        shipModDialog.OnObjectDrag(Vector2.one);

        // The highlight follows the list that GetVendorCargoItemDropContainer picks at the current
        // pointer position.
        if (GetVendorCargoItemDropContainer() == vendorAmmunitionContainer)
        {
            vendorAmmunitionHighlight.ShowHighlight(true);
            shipAmmunitionHighlight.HideHighlight();
        }
        else
        {
            vendorAmmunitionHighlight.HideHighlight();
            shipAmmunitionHighlight.ShowHighlight(true);
        }

        bool ctrlIsPressed = LORVEVEX.Common.RootLogic.Player.GetButton(ATWI.Action.Modifier1);
        bool shiftIsPressed = LORVEVEX.Common.RootLogic.Player.GetButton(ATWI.Action.Modifier2);
        // The two modifier buttons give counts of 1, 5, 10, or 100 when both are held;
        // SetDraggedItemCount then clamps the count to what the trade allows.
        if (ctrlIsPressed && shiftIsPressed)
            SetDraggedItemCount(100);
        else if (ctrlIsPressed)
            SetDraggedItemCount(10);
        else if (shiftIsPressed)
            SetDraggedItemCount(5);
        else
            SetDraggedItemCount(1);
    }

    public void ClickAmmunitionListItem(CargoListItem item)
    {
        // The first click, a click on another item, or a click more than 0.4 s of unscaled time
        // after the last one only records the click. For example, clicks on the same item at 10.0
        // and 10.3 pass, because 10.4 is not below 10.3.
        if (cargoItemClickedTime + 0.4f < Time.unscaledTime || clickedCargoItem != item)
        {
            cargoItemClickedTime = Time.unscaledTime;
            clickedCargoItem = item;
            return;
        }

        // The state is reset so that a third quick click starts a new pair instead of making
        // another trade.
        cargoItemClickedTime = 0;
        clickedCargoItem = null;

        if (IsVendorDisabledDueToHostiles)
            return;

        // A double-click on a vendor entry buys as many as possible, and one on a ship entry sells
        // the whole stack.
        if (GetItemContainer(item) == vendorAmmunitionContainer)
        {
            BuyMissileFromVendor(item, HowManyWeCanBuy(item));
        }
        else
        {
            SellMissileToVendor(item, HowManyWeCanSell(item));
        }

        PlaySound(dropAmmoSound);
        shipModDialog.RedrawDialog();
    }

    private void SetDraggedItemCount(int desiredCount)
    {
        // With no drag, or data that isn't a cargo item, the count is 0, which makes
        // EndVendorCargoItemDrag fail the drop.
        if (shipModDialog.DraggedObject == null || !(shipModDialog.DraggedData is CargoListItem item))
        {
            shipModDialog.DraggedCount = 0;
            return;
        }

        LayoutGroup dropContainer = GetVendorCargoItemDropContainer();
        // The count is clamped only over the other list. Over the origin the desired count shows
        // unclamped, since that drop trades nothing.
        if (dropContainer.GetComponent<RectTransform>() != shipModDialog.DragOrigin)
        {
            if (dropContainer == shipAmmunitionContainer)
            {
                // For example, a desired count of 10 with only 3 affordable or fitting gives 3.
                desiredCount = Mathf.Min(desiredCount, HowManyWeCanBuy(item));
            }
            else if (dropContainer == vendorAmmunitionContainer)
            {
                desiredCount = Mathf.Min(desiredCount, HowManyWeCanSell(item));
            }
        }

        // The dragged icon's label shows the current count.
        shipModDialog.DraggedObject.GetComponentInChildren<Text>().text = $"{desiredCount:N0}";
        shipModDialog.DraggedCount = desiredCount;
    }

    private LayoutGroup GetItemContainer(CargoListItem item)
    {
        // Walks up the parents, so an item nested at any depth inside a container is found;
        // returns null when it is in neither container.
        for (Transform t = item.transform; t != null; t = t.parent)
        {
            if (t == vendorAmmunitionContainer.transform)
                return vendorAmmunitionContainer;
            if (t == shipAmmunitionContainer.transform)
                return shipAmmunitionContainer;
        }

        return null;
    }

    [CanBeNull]
    private ShipSystems.Weapons.BaseMissile FindExistingMissileOfSameTypeAs(
        ShipSystems.Weapons.BaseMissile missile)
    {
        // Takes the first bay missile that is a different object from the hovered one and shares
        // its homing flag, to serve as the comparison baseline.
        return MissileBay
            .SelectMany(mb => mb.ItemManifest)
            .Where(e => e.Key is ShipSystems.Weapons.BaseMissile m && m != missile &&
                        m.MissileData.IsHoming == missile.MissileData.IsHoming)
            .Select(e => e.Key as ShipSystems.Weapons.BaseMissile)
            .FirstOrDefault();
    }

    private LayoutGroup GetVendorCargoItemDropContainer()
    {
        // Only the horizontal drop position is tested; any position not over the vendor list
        // counts as the ship list.
        if (!shipModDialog.IsPositionOverContainer(vendorAmmunitionContainer, shipModDialog.GetDropPosition().x))
        {
            return shipAmmunitionContainer;
        }

        return vendorAmmunitionContainer;
    }

    private void SellMissileToVendor(CargoListItem item, int count)
    {
        if (count <= 0)
            return;

        // Credits change only for priced items and only when a wallet is present. The stock then
        // leaves the bay and is added to the vendor.
        if (item.UnitCost > 0)
            PlayerWallet.IfPresent(pw => pw.Credits += item.UnitCost * count);

        MissileBay.Value.Take(item.CargoBayItem, count);
        Vendor.ChangeItemQuantity(item.CargoBayItem, count);
    }

    private void BuyMissileFromVendor(CargoListItem item, int count)
    {
        if (count <= 0)
            return;

        // This mirrors the sale: it debits unit cost times count, puts the missiles in the bay and
        // lowers the vendor's stock by the same count.
        if (item.UnitCost > 0)
            PlayerWallet.IfPresent(pw => pw.Credits -= item.UnitCost * count);

        MissileBay.Value.Put(item.CargoBayItem, count);
        Vendor.ChangeItemQuantity(item.CargoBayItem, -count);
    }

    private int HowManyWeCanBuy(CargoListItem item)
    {
        // Free items count as unlimited. Otherwise the result is floored, for example 130 credits
        // at 50 each gives 2.
        int howManyCanIAfford = item.UnitCost == 0
            ? int.MaxValue
            : Mathf.FloorToInt((float) PlayerMoney / item.UnitCost);

        // The fit is floored the same way, for example 7.5 free at volume 2 gives 3. The result is
        // the smallest of the affordable count, the fitting count and the listed count.
        int howManyCanIFit = Mathf.FloorToInt(
            MissileBay.Select(mb => mb.VolumeFree).OrElse(0) / item.CargoBayItem.Volume);

        return Mathf.Min(howManyCanIAfford, howManyCanIFit, item.Count);
    }

    private int HowManyWeCanSell(CargoListItem item)
    {
        // only safe to sell to the vendor, if it sells the component we're selling,
        // otherwise, we'd have to store a counter of unsold items in the item itself
        if (Vendor == null || !Vendor.GetPriceFor(item.CargoBayItem).HasValue)
            return 0;
        return item.Count;
    }

    private CargoListItem AddAmmunitionItemToList(Transform container)
    {
        // The clone is parented into the given list and activated, because the template itself is
        // inactive.
        RectTransform t = Instantiate(ammunitionItemTemplate, container);
        t.gameObject.SetActive(true);

        return t.GetComponent<CargoListItem>();
    }

    private OuterSpace.Affordability CanAffordToBuy(OuterSpace.SoldGood soldComponent)
    {
        // Money equal to the price counts as affordable.
        return PlayerMoney >= soldComponent.Price
            ? OuterSpace.Affordability.CanAfford
            : OuterSpace.Affordability.CannotAfford;
    }
}
}
