/*
 * Tip that appears only while the player ship is under attack, steers as a starship, and has at
 * least one TurretAI among its children, all of them in DefendShip mode. Each check falls back to
 * false when there is no player ship.
 */
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class TurretIsAutonomousTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            var attackerInRange = LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(s => s.GetComponent<DamageRelated.Damage>())
                .Select(d => d.Attackers.Any())
                .OrElse(false);

            if (!attackerInRange)
                return false;

            var isStarship = LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Steering>())
                .Select(st => st.isStarship)
                .OrElse(false);

            if (!isStarship)
                return false;

            var turret = LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .SelectMany(ps => ps.GetComponentsInChildren<TurretAI>());

            // This check is needed because All over an empty sequence is true, which would show
            // the tip on a ship without turrets.
            if (!turret.Any())
                return false;

            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .SelectMany(ps => ps.GetComponentsInChildren<TurretAI>())
                .All(ai => ai.TurretMode == TurretMode.DefendShip);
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
