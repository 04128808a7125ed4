/*
 * Contract for an AI order: a debug name, begin and complete hooks, a completion check, and a
 * position and color.
 */
using LORVEVEX.AI;
using LORVEVEX.Menu;
using UnityEngine;

namespace LORVEVEX.AI.Orders
{
    public interface Order
    {
        string DebugName { get; }

        void OnBegin();

        bool IsComplete();

        void OnComplete();

        Vector3 OrderPosition();

        Color OrderColor();
    }
}
