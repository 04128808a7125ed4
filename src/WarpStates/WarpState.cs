/*
 * Base for the ship's warp state machine. Each state holds its Steering and changes state by
 * assigning a new state object to steering.warpState. Transitions a state does not support are
 * left empty, so calling them does nothing rather than failing. Events are raised through
 * onWarpStateEvent with the state instance as sender, and they reach only the handlers attached to
 * that instance.
 */
using System;
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.WarpStates
{
    public abstract class WarpState
    {
        public event EventHandler<WarpStateEvent> raiseWarpStateEvent;

        protected readonly Steering steering;

        protected WarpState(Steering steering)
        {
            this.steering = steering;
        }

        protected void onWarpStateEvent(WarpStateEvent @event)
        {
            raiseWarpStateEvent?.Invoke(this, @event);
        }

        public abstract void update();
        public abstract void switchToPreparing();
        public abstract void switchToInWarp();
        public abstract void switchToExitingWarp();
        public abstract void switchToStandby();
        public abstract string getLabel();
        
        public abstract void CancelTacticalWarp();
        public abstract void RequestTacticalWarp();
    }

    public abstract class WarpStateEvent : System.EventArgs
    {
    }

    public class BeginPreparingForWarpEvent : WarpStateEvent
    {
    }
    
    public class EnterWarpEvent : WarpStateEvent
    {
    }
    
    public class EndWarpAccelerationEvent : WarpStateEvent
    {
    }
    
    public class BeginWarpDecelerationEvent : WarpStateEvent
    {
    }
    
    public class DroppedOutOfWarpEvent : WarpStateEvent
    {
    }
    
    public class WarpAbortedEvent : WarpStateEvent
    {
    }
}
