/*
 * Shows a tip while the player ship's Sensor reports anomalies. It withdraws the tip without
 * marking it read if they vanish.
 */
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class AnomalyDetectedTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            // Yields false when there is no player ship, so the tip cannot appear then.
            return EntityManagers.Instance.PlayerShipInstant
                .Select(ps => ps.GetComponent<Sensor>())
                .Select(s => s.HasAnomalies)
                .OrElse(false);
        }

        protected override bool DisappearCondition()
        {
            // Returning true skips FastUpdate's first phase, so the tip stays only for
            // secondsBeforeHide.
            return true; 
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            return false;
        }
        
        protected override bool AbortCondition()
        {
            return !AppearCondition();
        }
    }
}
