/*
 * Abstract base for AI behaviors: update step, completion check, cleanup hook, priority and
 * display name.
 */
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public abstract class AIBehavior : MonoBehaviour
    {
        public abstract void OnUpdate();

        public abstract bool IsComplete();

        public abstract void OnComplete();

        public abstract int Priority();

        public abstract string Name { get; }
    }
}
