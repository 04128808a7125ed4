/*
 * Builds the turrets tab. Redraw clears the list, then clones a template row for each turret among
 * the equipment grid components and wires that row's dropdown to the turret's mode. TurretListRow
 * exposes only setters for the row's two labels and its dropdown, which Redraw fills. Dropdown
 * options come from TurretCommandDropdownOptions in enum value order, and the selected index is
 * cast directly to and from TurretMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LORVEVEX.AI;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {

/// <summary>
/// One turret row logic
/// </summary>
public class TurretListRow : MonoBehaviour
{
    [SerializeField] Text                       nameText;
    [SerializeField] Text                       descriptionText;
    [SerializeField] Dropdown                   commandDropdown;

    public string                               Name                    {set => nameText.text = value;}
    public string                               Description             {set => descriptionText.text = value;}
    public Dropdown                             CommandDropdown         => commandDropdown;
}

/// <summary>
/// The turrets tab 
/// </summary>
public class TurretsTabLogic : ShipModDialogTab
{
    [SerializeField] LayoutGroup                  turretList;
    [SerializeField] RectTransform                turretListRowTemplate;

    /// <summary>
    /// Rebuilds the turret list from scratch.
    /// </summary>
    public override void Redraw()
    {
        // Clear
        ClearList(turretList, dontDeleteThese:turretListRowTemplate);
        // The template is activated so its clones are created active, then hidden again after the
        // loop. Clearing spares it so it can be reused on every redraw.
        turretListRowTemplate.gameObject.SetActive(true); 

        // Refill
        foreach (var ec in EquipmentGrids.Components)
        {
            var turret = ec as BaseTurretComponent;
            // Components that are not turrets get no row.
            if (turret == null) continue;

            // Instantiate new row
            var rtrans = Instantiate(turretListRowTemplate, turretList.transform);
            var tlr    = rtrans.GetComponent<TurretListRow>();

            tlr.Name   = $"Turret {turret.Hardpoint.GUIName}";
            tlr.Description 
                       = $"{turret.InstalledWeaponNameForGUI}, {turret.Hardpoint.Size}";

            tlr.CommandDropdown.AddOptions(TurretCommandDropdownOptions());
            // Setting the value without notify keeps the initial selection from firing the
            // listener and writing the mode back. Index and enum value only line up when
            // TurretMode's values run 0, 1, 2 and so on, in the option order.
            tlr.CommandDropdown.SetValueWithoutNotify((int)turret.TurretMode);
            tlr.CommandDropdown.onValueChanged.AddListener(value=>
                {
                    var tm = (TurretMode)value;
                    // Each closure captures the turret of its own iteration, so a change on one
                    // row affects only that turret.
                    turret.TurretMode = tm;
                });
        }
        turretListRowTemplate.gameObject.SetActive(false);  
        return;
    }

    List<string> TurretCommandDropdownOptions()
    {
        // GetValues returns the values sorted by value, which fixes the option order.
        var turretModes = Enum.GetValues(typeof(TurretMode)); 
        var options     = new List<string>();
        foreach (TurretMode m in turretModes) 
        { 
            options.Add(TurretModeDescriber.Name(m));
        }
        return options; 
    }
}
}
