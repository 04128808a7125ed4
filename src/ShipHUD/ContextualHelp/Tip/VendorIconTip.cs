/*
 * Tip that appears when the base no-enemies condition holds and the player ship's steering has a
 * vendor in range. DisappearCondition is always true and TipIsNoLongerNeededCondition is always
 * false.
 */
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class VendorIconTip : AppearWhenNoEnemiesAroundTip
    {
        protected override bool AppearCondition()
        {
            if (!base.AppearCondition())
                return false;
            
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Steering>())
                .Select(st => st.VendorInRange != null)
                .OrElse(false);
        }

        protected override bool DisappearCondition()
        {
            return true;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            return false;
        }
    }
}
