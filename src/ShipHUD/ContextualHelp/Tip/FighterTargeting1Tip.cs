/*
 * Shows a targeting tip after ten seconds when enemies are on radar and the player ship has no
 * target. Selecting a target hides it or retires it unseen.
 */
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class FighterTargeting1Tip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            // All three checks must pass. A missing player ship makes the middle check false
            // through OrElse.
            return Time.time > 10 &&
                   EntityManagers.Instance.PlayerShipInstant.Select(s => s.GetComponent<Targeting>()).Select(t => t.Target == null).OrElse(false) &&
                   EntityManagers.Instance.starshipCameraControl.GetComponent<SimpleRadar>().HasEnemies;
        }

        protected override bool DisappearCondition()
        {
            // This is false without a player ship, so the tip then neither hides nor retires.
            return EntityManagers.Instance.PlayerShipInstant.Select(s => s.GetComponent<Targeting>()).Select(t => t.Target != null).OrElse(false);
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            return DisappearCondition();
        }
    }
}
