/*
 * Tip that appears while the player ship's Targeting component has a target, and falls back to
 * false without a player ship. DisappearCondition is always true and TipIsNoLongerNeededCondition
 * is always false.
 */
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class TargetDamageOverlayTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Targeting>())
                .Select(t => t.Target != null)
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
