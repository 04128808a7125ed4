/*
 * Base class for the ship modification dialog tabs. Every property and helper forwards to the
 * serialized shipModDialog, so all tabs read money, wallet, vendor and equipment grids from that
 * one shared dialog. On enable, a coroutine waits frame by frame until the dialog's equipment
 * grids exist and then calls the subclass's Redraw. Subclasses can therefore assume EquipmentGrids
 * is non-null when Redraw runs from here.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Common;
using LORVEVEX.Utility;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {

public class GridWithExtent
{
    public EquipmentGrid     Grid;
    public RectInt           DropExtent; // ex. (-1,0)[2,1]
}

public abstract class ShipModDialogTab : MonoBehaviour
{
    [SerializeField] protected ShipModDialog   shipModDialog;
    public    abstract void                     Redraw              ();

    protected bool                              IsVendorDisabledDueToHostiles 
                                                => shipModDialog.IsVendorDisabledDueToHostiles;
    protected int                               PlayerMoney         
                                                => shipModDialog.PlayerMoney();
    protected Optional<CreditsHolder>           PlayerWallet        
                                                => shipModDialog.PlayerWallet();
    protected EquipmentGrids                    EquipmentGrids  
    { 
        get => shipModDialog.EquipmentGrids;
        set => shipModDialog.EquipmentGrids = value;
    }
    protected EquipmentVendor                   Vendor
                                                => shipModDialog.EffectiveVendor;

    void OnEnable () => StartCoroutine(DoEnable());
    IEnumerator DoEnable ()
    {
        while (EquipmentGrids == null) yield return new WaitForEndOfFrame();
        // Disabling only this component does not stop the coroutine, so this check keeps a tab
        // disabled during the wait from redrawing.
        if (isActiveAndEnabled) Redraw();
    }

    public virtual void OnVendorItemMouseLeave()
    {
        shipModDialog.RetriggerDisappearDescription();
    }

    protected void PlaySound (AudioClip sound)                      => shipModDialog.PlaySound(sound);
    protected static void ClearList (LayoutGroup list, 
                                     params Transform[] dontDeleteThese)
                                                                    => ShipModDialog.ClearList(list, dontDeleteThese);
    protected static void ClearList (Transform list,
                                     params Transform[] dontDeleteThese)  
                                                                    => ShipModDialog.ClearList(list, dontDeleteThese);
}
}
