/*
 * Fallback behavior that always spawns, does nothing, never completes and has priority -1000.
 */
namespace LORVEVEX.AI.Behaviors
{
    public class IdleBehavior : AIBehavior
    {
        public static IdleBehavior TrySpawn(BehaviorDrivenAI ai)
        {
            return ai.gameObject.AddComponent<IdleBehavior>();
        }

        public override void OnUpdate()
        { }

        public override bool IsComplete()
        {
            return false;
        }

        public override void OnComplete()
        {
        }

        public override int Priority()
        {
            return -1000;
        }

        public override string Name => "Idle";
    }
}
