/*
 * Shows a radar tip when no enemies are around and the radar has at least one target. It aborts
 * when either stops being true.
 */
using System.Linq;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class Radar2Tip : AppearWhenNoEnemiesAroundTip
    {
        protected override bool AppearCondition()
        {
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
