using UnityEngine;
using LORVEVEX.OuterSpace;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {

/// <summary>
/// Persists the sold good behind a vendor ship icon.
/// </summary>
public class VendorShipIcon : MonoBehaviour
{
    SoldGood               soldGood;

    public SoldGood        SoldGood 
    {
        get => soldGood;
        set => soldGood = value;
    }
}
}
