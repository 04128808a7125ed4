/*
 * Adds and runs a behavior that makes a ship enter orbit around the body named by its current
 * enter-orbit order. TrySpawn accepts only a ShipAI whose current order is an EnterOrbitOrder,
 * that is not warping, and whose steering already reports the order's body as its reference body.
 * Each update asks steering to enter orbit. The behavior ends when the order changes or the ship
 * is in orbit around that body, and steering input is then reset.
 */
using LORVEVEX.AI.Orders;
using UnityEngine;
using UnityEngine.Rendering;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.AI.Behaviors.Common
{
    public class EnterOrbitBehavior : AIBehavior
    {
        private ShipAI ai;

        public static EnterOrbitBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            // Only applicable to ships (not missiles).
            if (!(bdai is ShipAI ai))
            {
                return null;
            }
            
            ai.trace(typeof(EnterOrbitBehavior), "TrySpawn");
    
            if (!(ai.CurrentOrder is EnterOrbitOrder eOrder))
            {
                return null;
            }

            // Behavior cannot work while we're warping, or while we're not yet in the target's sphere of influence.
            if (ai.Steering.isWarping || ai.Steering.getReferenceBody() != eOrder.TargetSoi)
            {
                return null;
            }

            var result = ai.gameObject.AddComponent<EnterOrbitBehavior>();
            // AddComponent cannot pass arguments, so the AI is set here; every other method
            // dereferences it.
            result.ai = ai;
            return result;
        }

        public override void OnUpdate()
        {
            if (!(ai.CurrentOrder is EnterOrbitOrder))
            {
                return;
            }
            // Skipped once the order has been replaced, so the next IsComplete check ends the
            // behavior.
            ai.Steering.enterOrbit();
        }

        public override bool IsComplete()
        {
            EnterOrbitOrder eOrder = ai.CurrentOrder as EnterOrbitOrder;
            return eOrder == null || ai.Steering.IsInOrbit && ai.Steering.getReferenceBody() == eOrder.TargetSoi;
        }

        public override void OnComplete()
        {
            ai.trace(this, "complete");
            ai.Steering.resetAllInput();
        }

        public override int Priority()
        {
            return MoveBehavior.ConstantPriority + 10;
        }

        public override string Name => "Entering orbit";
    }
}
