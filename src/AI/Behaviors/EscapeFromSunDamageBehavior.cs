/*
 * An EvadeBehavior that reacts to a DistanceBasedDamager on the AI's object, using the damager's
 * Spawner transform as the target. Movement comes from EvadeBehavior. The behavior completes once
 * the source is destroyed or inactive, or once the damager component is gone. Its priority is the
 * base priority plus 1000.
 */
using LORVEVEX.DamageRelated;
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public class EscapeFromSunDamageBehavior : EvadeBehavior
    {
        /// <summary>
        /// The damager check comes before the ShipAI check; either one failing returns null.
        /// </summary>
        public static new EvadeBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var dbd = bdai.GetComponent<DistanceBasedDamager>();
            if (dbd == null)
            {
                return null;
            }

            if (!(bdai is ShipAI ai))
            {
                return null;
            }

            ai.trace(typeof(EscapeFromSunDamageBehavior), "Spawning because taking damage from " + dbd.Spawner.transform.name);

            var newBehavior = ai.gameObject.AddComponent<EscapeFromSunDamageBehavior>();
            newBehavior.ai = ai;
            newBehavior.target = dbd.Spawner.transform;

            return newBehavior;
        }

        public override bool IsComplete()
        {
            if (this.target == null || !this.target.gameObject.activeInHierarchy)
            {
                ai.trace(this, "complete, source of damage is gone");
                return true;
            }

            if (ai.GetComponent<DistanceBasedDamager>() == null)
            {
                ai.trace(this, "complete, no longer taking damage from " + this.target.name);
                return true;
            }

            return false;
        }

        public override int Priority()
        {
            return base.Priority() + 1000;
        }

        public override string Name => "Escaping from sun " + target.name;
    }
}
