/*
 * Tip suggesting a warp. It appears when the current target is more than 10000 units from the
 * player ship and the ship is a starship that can warp but is not warping. It is no longer needed
 * once the ship warps.
 */
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class WarpToTargetTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            if (!LORVEVEX.Utility.EntityManagers.Instance.PlayerShipPresent)
                return false;

            var playerShip = LORVEVEX.Utility.EntityManagers.Instance.PlayerShip;
            
            // Uses the target's EffectivePosition, so a target 12000 units away passes and one
            // 8000 units away does not.
            var minDistance = LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Targeting>())
                .Select(targeting => targeting.Target)
                .Select(tgt => Vector3.Distance(tgt.EffectivePosition, playerShip.transform.position) > 10000f)
                .OrElse(false);
            
            if (!minDistance)
                return false;
            
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Steering>())
                .Select(st => !st.isWarping && st.isStarship && st.warpMaxSpeed > 0f)
                .OrElse(false);
        }

        protected override bool DisappearCondition()
        {
            return true;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            // Returns true while warping, and falls back to false without a player ship.
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<ShipSystems.Steering>())
                .Select(st => st.isWarping)
                .OrElse(false);
        }
    }
}
