/*
 * Timed phase after warp: the end time is fixed at construction, 1.5 seconds of game time later,
 * and the first update at or past it moves to standby. While leaving warp, every other transition
 * and both tactical warp calls do nothing.
 */
using LORVEVEX.Effects;
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.WarpStates
{
    public class WarpStateExitingWarp : WarpState
    {
        private readonly float endTime;

        public WarpStateExitingWarp(Steering steering) : base(steering)
        {
            endTime = Time.time + 1.5f;
        }


        public override void update()
        {
            if (Time.time >= endTime)
            {
                switchToStandby();
            }
        }

        public override void switchToExitingWarp()
        {
            
        }

        public override void switchToInWarp()
        {
            
        }

        public override void switchToPreparing()
        {
            
        }

        public override void switchToStandby()
        {
            // The standby state is installed before DroppedOutOfWarpEvent is raised on this
            // instance, so handlers already see it in steering.warpState.
            steering.warpState = new WarpStateStandby(steering);
            onWarpStateEvent(new DroppedOutOfWarpEvent());
        }

        public override string getLabel()
        {            
            return "Leaving warp";
        }

        public override void CancelTacticalWarp()
        {
            
        }

        public override void RequestTacticalWarp()
        {
            
        }
    }
}
