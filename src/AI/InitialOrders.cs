/*
 * One-shot component that, on Start, turns its serialized order list into orders on the ShipAI of
 * the same object, then removes itself.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.AI.Orders;
using UnityEngine;

namespace LORVEVEX.AI
{
    public class InitialOrders : MonoBehaviour
    {
        [SerializeField]
        private List<SerializedOrder> orders;

        private void Start()
        {
            ShipAI ai = GetComponent<ShipAI>();
            if (ai == null)
            {
                throw new InvalidOperationException("AI not found");
            }
            // Orders are added in list order, so the first entry becomes the current order.
            foreach (var order in orders)
            {
                ai.AddOrder(SpawnOrder(ai, order));
            }
            Destroy(this);
        }

        /// <summary>
        /// Maps each serialized type to its order with the position or radar target argument; an
        /// unrecognized type throws ArgumentOutOfRangeException.
        /// </summary>
        private static Order SpawnOrder(ShipAI ai, SerializedOrder order)
        {
            switch (order.OrderType)
            {
                case SerializedOrderType.MOVE:
                    return new MoveOrder(ai, order.PositionArgument);
                case SerializedOrderType.ATTACK:
                    return new AttackOrder(order.RadarTargetArgument);
                case SerializedOrderType.ESCORT:
                    return new EscortOrder(order.RadarTargetArgument);
                case SerializedOrderType.ENTER_ORBIT:
                    return new EnterOrbitOrder(ai, order.RadarTargetArgument);
                case SerializedOrderType.PATROL:
                    return new PatrolOrder(ai, order.PositionArgument);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
