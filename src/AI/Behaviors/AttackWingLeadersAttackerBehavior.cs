/*
 * Attack run aimed at whatever WingLeader.FindAttackerTarget returns, ranking 10 above a normal
 * attack run. It reuses the parent's firing, completion and cleanup logic.
 */
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public class AttackWingLeadersAttackerBehavior : AttackRunBehavior
    {
        /// <summary>
        /// BehaviorSpawner looks up TrySpawn by name on this exact type, so this hiding method is
        /// the one it calls. It returns null when there is no ShipAI, no wing leader, or no
        /// attacker.
        /// </summary>
        public static new AttackWingLeadersAttackerBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            if (!(bdai is ShipAI ai))                               return null;
            if (ai.WingLeader == null)                              return null;

            var target = ai.WingLeader.FindAttackerTarget();
            if (target == null)                                     return null;

            ai.trace(typeof(AttackWingLeadersAttackerBehavior), "Spawning because " + target.DebugName + " is attacking " + ai.WingLeader.name);;

            var newBehavior = ai.gameObject.AddComponent<AttackWingLeadersAttackerBehavior>();
            newBehavior.ai = ai;
            newBehavior.targetShip = target;
            newBehavior.beginTime = Time.time;
            return newBehavior;
        }

        public override int Priority()
        {
            return base.Priority() + 10;
        }

        public override string Name => "Attacking WL's attacker " + this.targetShip.RadarTarget.name;
    }
}
