/*
 * Steering tip for players without a joystick that appears while starship controls are active and
 * no joystick is connected. DisappearCondition is always true and TipIsNoLongerNeededCondition is
 * always false.
 */
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class StarshipSteering1NoJoystickTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerIsUsingStarshipControls &&
                   !RootLogic.Player.controllers.Joysticks.Any();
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
