/*
 * Steering tip for joystick users that appears while starship controls are active and at least one
 * joystick is connected. DisappearCondition is always true and TipIsNoLongerNeededCondition is
 * always false.
 */
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class StarshipSteering1JoystickTip : ContextualTip
    {
        protected override bool AppearCondition()
        {
            return LORVEVEX.Utility.EntityManagers.Instance.PlayerIsUsingStarshipControls &&
                   RootLogic.Player.controllers.Joysticks.Any();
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
