/*
 * Fills a vendor list entry from a sold good. Icon and name come from the prefab's
 * EquipmentGridComponent, and the description joins type, grid span and a price formatted by
 * affordability.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using LORVEVEX.Common;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {
/// <summary>
/// "Something for sale" list item.
/// </summary>
public class VendorItemListItem : BaseListItem
{
    [SerializeField] SoldGood          soldComponent;

    public   EquipmentGridComponent    Component => soldComponent.Prefab.transform.GetComponent<EquipmentGridComponent>();
    public   int                       Price     => soldComponent.Price;

    public void Initialize (SoldGood sc, Affordability affordability)
    {
        var ec = sc.Prefab.GetComponent<EquipmentGridComponent>();

        iconImage.sprite = ec.Icon; 
        nameText.text    = ec.GuiName;

        var sb = new StringBuilder();
        // A GridSpan of (2,1) shows as "2x1".
        sb.Append($"{ec.ComponentType}, {ec.GridSpan.x}x{ec.GridSpan.y}, ");
        sb.Append(TextFormatter.FormatPrice(sc.Price, affordability));
        descriptionText.text = sb.ToString();

        // Stored so that Component and Price read this good later. The GameObject is also renamed
        // to the item's display name.
        soldComponent = sc;
        name = ec.GuiName;
    }
}
}
