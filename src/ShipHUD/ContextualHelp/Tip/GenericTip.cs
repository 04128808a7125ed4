/*
 * Shows whenever the slot is free and dependencies are met, stays for secondsBeforeHide, and is
 * never retired early.
 */
namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class GenericTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return true;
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
