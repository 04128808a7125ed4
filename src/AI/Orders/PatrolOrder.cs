/*
 * A MoveOrder that records the ship's position when it begins. On completion it queues a new
 * PatrolOrder back to that start point, so the ship shuttles between the two points. A universe
 * recenter shifts the start point along with the base coordinates.
 */
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.AI.Orders
{
    public class PatrolOrder : MoveOrder
    {
        private Vector3 startingPoint;

        public PatrolOrder(ShipAI ai, Vector3 destinationWorldCoordinates) : base(ai, destinationWorldCoordinates)
        { }

        public override void OnComplete()
        {
            base.OnComplete();
            ai.AddOrder(new PatrolOrder(ai, startingPoint));
        }

        public override void OnBegin()
        {
            startingPoint = ai.transform.position;
        }

        public string DebugName => $"Patrol {this.startingPoint} <-> {this.WorldCoordinates}";

        protected override void OnUniverseRecenterEvent(object sender, Vector3 offset)
        {
            base.OnUniverseRecenterEvent(sender, offset);
            this.startingPoint += offset;
        }
    }
}
