/*
 * Shows one cargo entry in a dialog list and keeps the item, count and unit price it was drawn
 * with, so that the drag and click handlers can read them back later.
 */
using System.Text;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems.Inventory;
using LORVEVEX.ShipSystems.Weapons;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
    public class CargoListItem : BaseListItem
    {
        private CargoBayItem cargoBayItem;
        private int count;
        private int unitCost;

        [CanBeNull]
        public CargoBayItem CargoBayItem => cargoBayItem;

        public int Count => count;
        public int UnitCost => unitCost;

        /// <summary>
        /// Must run before the getters are read; until then CargoBayItem is null and Count and
        /// UnitCost are 0.
        /// </summary>
        public void Initialize(CargoBayItem cbi, int count, int unitCost,
            OuterSpace.Affordability affordability)
        {
            iconImage.sprite = cbi.Icon;

            nameText.text =
                $"{cbi.Label} ({count})";

            StringBuilder desc = new StringBuilder();
            desc.Append(
                $"{cbi.Description}, {cbi.Volume} vol, ");
            // The price is formatted together with the affordability flag, so the text can show
            // whether the player can pay.
            desc.Append(TextFormatter.FormatPrice(unitCost, affordability));
            descriptionText.text = desc.ToString();

            this.cargoBayItem = cbi;
            this.count = count;
            this.unitCost = unitCost;
            name = cbi.GuiName;
        }
    }
}
