/*
 * Steers a ship away from any other known object, friend or foe, that comes within 50 units,
 * reusing EvadeBehavior's movement and course choice. Spawning, completion, priority and name are
 * replaced, so there is no threat geometry, shield or missile logic.
 */
using LORVEVEX.AI;
using System;
using System.Linq;
using UnityEngine;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.AI.Behaviors
{
    public class KeepDistanceBehavior : EvadeBehavior
    {
        /// <summary>
        /// Hides the base constant inside this class only. TrySpawn and IsComplete here use 50, and
        /// the inherited Evade steering reads neither value.
        /// </summary>
        private const float SAFE_DISTANCE = 50;

        public static KeepDistanceBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var ai = bdai as ShipAI;
            if (ai == null)
            {
                return null;
            }

            var t = ai.Sensor.KnownObjects.FirstOrDefault(ko
                => ko.RadarTarget.gameObject != ai.gameObject
                && ai.transform.DistanceTo(ko.RadarTarget) < SAFE_DISTANCE);

            if (t != null)
            {
                ai.trace(typeof(KeepDistanceBehavior),
                    String.Format("Spawning because distance to {0} is below {1}m",
                        t.DebugName, SAFE_DISTANCE));

                var bhv = ai.gameObject.AddComponent<KeepDistanceBehavior>();
                bhv.ai = ai;
                bhv.target = t.RadarTarget.transform;

                return bhv;
            }
            
            return null;
        }

        /// <summary>
        /// Has no minimum evading time, missile rule or shield rule. The behavior ends only when
        /// the target disappears or is 50 or more units away.
        /// </summary>
        public override bool IsComplete()
        {
            if (target == null || !target.gameObject.activeInHierarchy)
            {
                ai.trace(this, "complete because target gone");

                return true;
            }

            if (ai.transform.DistanceTo(target) >= SAFE_DISTANCE)
            {
                ai.trace(this, "complete because distance increased");

                return true;
            }

            return false;
        }

        public override int Priority()
        {
            // A fixed value. EvadeBehavior's priority runs from -100 to 300, so a timid evader can
            // outrank this one.
            return 280;
        }

        public override string Name {
            get {
                return "Clear " + target.name;
            }
        }
    }
}
