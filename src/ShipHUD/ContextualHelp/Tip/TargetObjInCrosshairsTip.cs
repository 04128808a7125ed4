/*
 * Tip that appears when a radar target sits near the player ship's forward axis, measured in
 * ship-local space rather than screen space.
 */
using System.Linq;
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class TargetObjInCrosshairsTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            var em = LORVEVEX.Utility.EntityManagers.Instance;
            if (!em.PlayerShipPresent)
                return false;

            var objScreenPositions = em.radarTargets.All().Select(t =>
                    em.PlayerShip.transform.InverseTransformPoint(t.transform.position));

            // change these  values if the crosshairs are resized
            return objScreenPositions.Any(p => p.z > 0f && Mathf.Abs(p.x) < 0.2f && Mathf.Abs(p.y) < 0.2f);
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
