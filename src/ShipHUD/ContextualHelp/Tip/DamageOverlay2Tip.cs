/*
 * Shows a tip when no radar target belongs to the PIRATES race. It stays up for secondsBeforeHide.
 */
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class DamageOverlay2Tip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            // All returns true on an empty sequence, so with no radar targets at all the tip can
            // still appear.
            return EntityManagers.Instance.radarTargets.All().All(t => t.race != Race.PIRATES);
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
