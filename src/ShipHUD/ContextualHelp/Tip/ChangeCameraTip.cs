/*
 * Never shows through SlowUpdate because AppearCondition is false. Once shown, it hides when the
 * player stops using starship controls.
 */
using LORVEVEX.Utility;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class ChangeCameraTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return false;
        }

        protected override bool DisappearCondition()
        {
            return !EntityManagers.Instance.PlayerIsUsingStarshipControls;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            return false;
        }
    }
}
