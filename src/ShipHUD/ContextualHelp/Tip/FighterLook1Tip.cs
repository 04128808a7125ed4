/*
 * Teaches looking around. It records the ship's rotation and treats the tip as done once the ship
 * turns more than 10 degrees from that rotation.
 */
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp.Tip
{
    public class FighterLook1Tip : ContextualTip
    {
        /// <summary>
        /// Identity means no rotation has been recorded yet, and TipIsNoLongerNeededCondition keeps
        /// retrying while it holds.
        /// </summary>
        private Quaternion playerRotation = Quaternion.identity;

        private void Awake()
        {
            trySavePlayerRotation();
            // Re-recording on show measures the 10 degrees from where the ship faced when the tip
            // appeared, not from Awake.
            RaiseShownEvent += (s, e) => trySavePlayerRotation();
        }

        protected override bool AppearCondition()
        {
            return !EntityManagers.Instance.PlayerIsUsingStarshipControls;
        }

        protected override bool DisappearCondition()
        {
            return Quaternion.Angle(playerRotation, EntityManagers.Instance.PlayerShip.transform.rotation) > 10;
        }

        protected override bool TipIsNoLongerNeededCondition()
        {
            // Before any rotation is saved, the method only tries to save one and reports the tip
            // as still needed.
            if (playerRotation == Quaternion.identity)
            {
                trySavePlayerRotation();
                return false;
            }
            else
            {
                // A player who has already turned 10 degrees before the tip shows retires it
                // without ever seeing it.
                return Quaternion.Angle(EntityManagers.Instance.PlayerShip.transform.rotation, playerRotation) > 10;
            }
        }

        private void trySavePlayerRotation()
        {
            // The null-conditional leaves playerRotation unchanged when EntityManagers has no
            // instance yet.
            EntityManagers.Instance?.PlayerShipInstant
                .Select(s => s.transform.rotation)
                .IfPresent(r => playerRotation = r);
        }
    }
}
