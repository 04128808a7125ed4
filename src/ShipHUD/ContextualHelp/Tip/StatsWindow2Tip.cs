/*
 * Tip that appears when the base no-enemies condition holds and the player ship's steering reports
 * a g-force above 0.1. With no player ship the value falls back to 0, so the tip stays hidden.
 */
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class StatsWindow2Tip : AppearWhenNoEnemiesAroundTip
    {
        protected override bool AppearCondition()
        {
            if (!base.AppearCondition()) return false;

            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Steering>())
                .Select(s => s.gForce())
                .OrElse(0f) > 0.1f;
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
