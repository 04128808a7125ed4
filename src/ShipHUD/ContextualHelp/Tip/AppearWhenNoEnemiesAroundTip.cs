/*
 * Shows a tip only while the camera's SimpleRadar sees no enemies, and aborts it as soon as
 * enemies appear.
 */
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class AppearWhenNoEnemiesAroundTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return !EntityManagers.Instance.starshipCameraControl.GetComponent<HUDWidget.SimpleRadar>().HasEnemies;
        }

        protected override bool DisappearCondition()
        {
            return true;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            return false;
        }
        
        protected override bool AbortCondition()
        {
            // This is a virtual call, so subclasses that narrow AppearCondition also abort when
            // their own narrower condition fails.
            return !AppearCondition();
        }
    }
}
