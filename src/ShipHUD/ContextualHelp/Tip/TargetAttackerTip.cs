/*
 * Tip that appears while the player ship's Damage component lists any attacker, and falls back to
 * false without a player ship. DisappearCondition is always true and TipIsNoLongerNeededCondition
 * is always false.
 */
using System.Linq;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class TargetAttackerTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(s => s.GetComponent<DamageRelated.Damage>())
                .Select(d => d.Attackers.Any())
                .OrElse(false);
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
