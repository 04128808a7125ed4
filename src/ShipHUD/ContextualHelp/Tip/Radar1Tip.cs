/*
 * Shows a radar tip when no enemies are around but at least one radar target exists.
 */
using System.Linq;
using LORVEVEX.Utility;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class Radar1Tip : AppearWhenNoEnemiesAroundTip
    {
        protected override bool AppearCondition()
        {
            // The inherited AbortCondition calls this override, so losing every radar target also
            // aborts the tip.
            return base.AppearCondition() && EntityManagers.Instance.radarTargets.All().Any();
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
