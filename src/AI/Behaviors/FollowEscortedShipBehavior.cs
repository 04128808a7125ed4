/*
 * Keeps a ship escorting under an EscortOrder within 300 units of its escort target over short and
 * medium distances. TrySpawn declines when the target is already within 300, or when the ship can
 * warp and the target is beyond its minimal warp distance. Each update steers toward the target at
 * full throttle and uses the afterburner below 90% of the velocity limit. The behavior completes
 * when the target is gone, the order changes, or the target is within 300 again.
 */
using LORVEVEX.AI.Orders;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public class FollowEscortedShipBehavior : AIBehavior
    {
        private const float ESCORT_DISTANCE = 300;
        private static readonly System.Type ME = typeof(FollowEscortedShipBehavior);
        private EscortOrder order;
        private ShipAI ai;

        private FollowEscortedShipBehavior(EscortOrder order)
        {
            this.order = order;
        }

        public static FollowEscortedShipBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            if (!(bdai is ShipAI ai))                                   return null;

            ai.trace(ME, "TrySpawn");
            if (!(ai.CurrentOrder is EscortOrder escortOrder))          { ai.trace(ME, "no because no order"); return null; }

            var distance = ai.transform.DistanceTo(escortOrder.EscortTarget);
            // This range limit applies only to warp-capable ships; others follow at any distance.
            if (ai.Steering.IsWarpCapable
                && distance > ai.Steering.MinimalWarpDistance)          { ai.trace(ME, "no because too far (needs warp)"); return null; }

            if (distance <= ESCORT_DISTANCE)                            { ai.trace(ME, "no because within distance"); return null; }

            ai.trace(ME, "yes");
            var newBehavior = ai.gameObject.AddComponent<FollowEscortedShipBehavior>();
            newBehavior.ai = ai;
            newBehavior.order = escortOrder;

            return newBehavior;
        }

        public override void OnUpdate()
        {
            this.ai.Steering.autopilotCourse = this.ai.transform.Towards(this.order.EscortTarget);
            ai.Steering.goForward();
            // For example, at 0.8 of the velocity limit the afterburner is full on; at 0.95 it is
            // off.
            ai.Steering.afterburn((this.ai.Steering.getVelocityRelativeToVelocityLimit() < 0.9f) ? 1f : 0f);
        }

        public override bool IsComplete()
        {
            // The order comparison is by reference, so any newly given order, even another escort,
            // ends this behavior.
            return (this.order.EscortTarget == null
                || this.ai.CurrentOrder != this.order
                || ai.transform.DistanceTo(order.EscortTarget) <= ESCORT_DISTANCE);
        }

        public override void OnComplete()
        {
            ai.trace(this, "complete");
            this.ai.Steering.autopilotCourse = null;
            ai.Steering.resetAllInput();
            return;
        }

        public override int Priority()
        {
            // -990 is just above IdleBehavior's -1000, so most behaviors outrank it.
            return -990;
        }

        public override string Name => "Escorting";
    }
}
