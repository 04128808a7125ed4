/*
 * Never shows through SlowUpdate because AppearCondition is false. Once shown, it hides when the
 * ship mod dialog closes, and it is retired only after more than 30 seconds on screen.
 */
using UnityEngine;
using LORVEVEX.Utility;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class ShipModDialogTip : AppearWhenNoEnemiesAroundTip
    {
        private float timeOnScreen;

        protected override bool AppearCondition()
        {
            return false;
        }

        protected override bool DisappearCondition()
        {
            // Counts frame time only while FastUpdate polls this condition, so this total is what
            // CanMarkAsRead compares to 30.
            timeOnScreen += Time.deltaTime;
            return EntityManagers.Instance.ShipModDialog == null;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            return false;
        }

        protected override bool CanMarkAsRead()
        {
            // At 30 seconds or less, Close restarts SlowUpdate instead of retiring the tip.
            return timeOnScreen > 30;
        }
    }
}
