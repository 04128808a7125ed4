/*
 * Shows a tip after 60 seconds of game time while the radar has enemies. It stays up for
 * secondsBeforeHide.
 */
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class DamageOverlay1Tip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            // Time.time is scaled time since startup, so paused time does not count toward the 60
            // seconds.
            return Time.time > 60 && EntityManagers.Instance.starshipCameraControl.GetComponent<HUDWidget.SimpleRadar>().HasEnemies;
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
