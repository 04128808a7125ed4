/*
 * Idle warp state: it waits for a warp target and then moves to preparing, or enters warp at once
 * when asked directly or for a tactical warp. The direct route builds a temporary preparing state
 * with a destination MinimalWarpDistance ahead and lets it perform the switch into warp. On that
 * route, BeginStockpilingForWarp is not called and the ship does not align first.
 */
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using UnityEngine;

namespace LORVEVEX.WarpStates
{
    public class WarpStateStandby : WarpState
    {
        public WarpStateStandby(Steering steering) : base(steering)
        {
        }

        public override void update()
        {
            if (steering.warpTarget != null)
            {
                switchToPreparing();
            }
        }

        public override void switchToExitingWarp()
        {
            
        }

        public override void switchToInWarp()
        {
            var preparingState = new WarpStatePreparing(steering)
            {
                WarpDestination = steering.transform.position + steering.transform.forward * steering.MinimalWarpDistance
            };
            steering.warpState = preparingState;
            // Steering has not subscribed to the temporary state, so its events are passed on
            // through this one.
            preparingState.raiseWarpStateEvent += (sender, @event) => onWarpStateEvent(@event);
            // Runs on the preparing state just installed, whose own switchToInWarp replaces it
            // with the InWarp state; its forwarded events arrive with this standby instance as
            // sender.
            steering.warpState.switchToInWarp();
        }

        public override void switchToPreparing()
        {
            steering.GetComponent<PowerSystem>().BeginStockpilingForWarp();
            steering.warpState = new WarpStatePreparing(steering);
            onWarpStateEvent(new BeginPreparingForWarpEvent());
        }

        public override void switchToStandby()
        {
            
        }

        public override string getLabel()
        {
            // Standby has no status text, so callers receive null.
            return null;
        }

        public override void CancelTacticalWarp()
        {
            
        }

        public override void RequestTacticalWarp()
        {
            // This must run first, so steering.warpState already holds the new InWarp instance
            // when the tactical flag is set on it.
            switchToInWarp();
            // The new InWarp state is a tactical one, extended for as long as the request lasts.
            steering.warpState.RequestTacticalWarp();
        }
    }
}
