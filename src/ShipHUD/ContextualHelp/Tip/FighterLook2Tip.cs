/*
 * Shows a tip after five seconds when the player is not using starship controls. Forward speed
 * above 5 both hides it and retires it early.
 */
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class FighterLook2Tip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return Time.time > 5 && !EntityManagers.Instance.PlayerIsUsingStarshipControls;
        }

        protected override bool DisappearCondition()
        {
            return EntityManagers.Instance.PlayerShip.GetComponent<ShipSystems.Steering>().calcForwardSpeed() > 5;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            // Reusing DisappearCondition retires the tip unseen if the player already moves faster
            // than 5.
            return DisappearCondition();
        }
    }
}
