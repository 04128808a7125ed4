/*
 * Makes a ship AI flee from a projectile aimed at it or from a hostile ship closing from behind,
 * then fly a loose course away until the threat passes. TrySpawn finds the threat, and on success
 * it adds the behavior as a component and fills in ai, target and, for missiles, targetAsMissile.
 * Each OnUpdate runs Evade, which picks a course with MakeEvasiveCourse, steers onto it through
 * ReachCourse, and then adds random wobble, thrust and afterburner. IsComplete decides when
 * evasion ends. Subclasses reuse the steering and replace spawning, completion and course choice.
 */
using LORVEVEX.AI;
using System;
using System.Linq;
using UnityEngine;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;

namespace LORVEVEX.AI.Behaviors
{
    public class EvadeBehavior : AIBehavior
    {
        /// <summary>
        /// Distance in world units within which a bullet that is not a missile, or a hostile
        /// pursuer, counts as a threat. IsComplete also uses it as the distance at which evasion
        /// may end.
        /// </summary>
        const float SAFE_DISTANCE = 500;
        const float MIN_EVADING_TIME = 3;

        private float behaviorStartTime;
        
        protected Transform target;
        /// <summary>
        /// Counts down by one per Evade call, not per second. When it reaches zero, a new course is
        /// blended in.
        /// </summary>
        private float timeToChangeCourse;
        private Vector3 course;
        /// <summary>
        /// Switches Evade from steering onto the course to random wobble. It is cleared whenever a
        /// new course is chosen.
        /// </summary>
        private bool courseReached;
        protected ShipAI ai;
        private MissileProjectile targetAsMissile;

        private static readonly Type ME = typeof(EvadeBehavior);
        
        /// <summary>
        /// Checks projectiles first and hostile pursuers second. Each path spawns only with
        /// probability PilotSkill01, so a pilot at 0.7 reacts on about 70% of calls.
        /// </summary>
        public static EvadeBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var ai = bdai as ShipAI;
            if (ai == null)
            {
                return null;
            }
            
            ai.trace(ME, "TrySpawn");

            // Any missile aimed at us qualifies whatever its position. Another bullet must be
            // within SAFE_DISTANCE, lie behind us (negative local z) and have us nearly dead ahead
            // of it (local forward component above 0.95). The null-conditional yields null when
            // there is no bullet list.
            var incoming = EntityManagers.Instance.bullets.BulletsForTarget(ai.GetComponent<RadarTarget>())?
                .FirstOrDefault(b => b is MissileProjectile
                    || (ai.transform.DistanceTo(b) < SAFE_DISTANCE
                    && ai.transform.LocalTowards(b.transform).z < 0
                    && b.transform.LocalTowards(ai.transform.position).z > 0.95f
                    ));
            
            if (incoming != null && UnityEngine.Random.value <= ai.PilotSkill01)
            {
                var bhv = ai.gameObject.AddComponent<EvadeBehavior>();
                bhv.ai = ai;
                bhv.target = incoming.transform;
                bhv.targetAsMissile = incoming.GetComponent<MissileProjectile>();
                // Only this path stamps the start time. The pursuer path leaves it at 0, so the
                // MIN_EVADING_TIME hold stops mattering for pursuers once game time passes three
                // seconds.
                bhv.behaviorStartTime = Time.time;
            
                return bhv;
            }

            // Gates only pursuer evasion, so projectiles are evaded even at full shields. Spawning
            // needs shields at or below 0.8, while IsComplete ends above 0.9, so the behavior does
            // not flip back and forth at a single threshold.
            if (ai.Damage.SimplifiedShieldLevel() > 0.8f)
            {
                ai.trace(ME, "no because shields still high");

                return null;
            }
            
            var pursuer = ai.Sensor.KnownObjects.FirstOrDefault(ko =>
                ai.HostileRaces.Contains(ko.Race)
                && ai.transform.DistanceTo(ko) < SAFE_DISTANCE
                && ai.transform.LocalTowards(ko).z < 0
                && ((ko.RadarTarget.transform).LocalTowards(ai).z > 0.95f));
            
            if (pursuer != null && UnityEngine.Random.value <= ai.PilotSkill01)
            {
                ai.trace(ME, "yes " + pursuer.DebugName);
                var bhv = ai.gameObject.AddComponent<EvadeBehavior>();
                bhv.ai = ai;
                bhv.target = pursuer.RadarTarget.transform;

                return bhv;
            }
            
            ai.trace(ME, "no because no threat");

            return null;
        }

        public override void OnUpdate()
        {
            Evade();
        }

        /// <summary>
        /// Checks run in this order: minimum time, a vanished or inactive target, a retargeted
        /// missile, a target no longer facing us, distance, shields. A missile skips the last three
        /// checks and ends only when it is gone or aimed elsewhere.
        /// </summary>
        public override bool IsComplete()
        {
            if (behaviorStartTime + MIN_EVADING_TIME > Time.time)
            {
                return false;
            }

            if (target == null || !target.gameObject.activeInHierarchy)
            {
                ai.trace(this, "complete because target gone");

                return true;
            }

            if (targetAsMissile != null)
            {
                // wait until the missile misses or self destructs

                if (targetAsMissile.Target != ai.GetComponent<RadarTarget>())
                {
                    return true;
                }
                
                return false;
            }

            if (target.transform.InverseTransformPoint(ai.transform.position).z < 0)
            {
                ai.trace(this, "complete because " + target.name + " no longer looking at us");

                return true;
            }

            if (ai.transform.DistanceTo(target) >= SAFE_DISTANCE)
            {
                ai.trace(this, "complete because safe distance to " + target.name + " attained");

                return true;
            }

            if (ai.Damage.SimplifiedShieldLevel() > 0.9f)
            {
                ai.trace(this, "complete because our shields recharged");

                return true;
            }

            return false;
        }

        public override void OnComplete()
        {
            ai.trace(this, "complete");

            ai.Steering.resetAllInput();
        }

        public override int Priority()
        {
            // Braver and more aggressive pilots evade at lower priority. Courage01 0.5 and
            // Aggressiveness01 0.2 give 300 - 50 - 60 = 190, and the full range runs from 300 down
            // to -100.
            return Mathf.RoundToInt(300 - ai.Courage01 * 100 - ai.Aggressiveness01 * 300);
        }

        public override string Name {
            get {
                return "Evading " + (target != null ? target.name : "null");
            }
        }

        private void Evade()
        {
            // fly a somewhat random course while increasing distance to our foe

            if (ai.Steering == null)
            {
                return; // dead already
            }

            if (ai.Guns != null)
            {
                ai.Guns.CeaseFire(true);
            }

            // A zero course means no course has been chosen yet. The countdown is 30 to 120 calls
            // plus 2000 × (1 − PilotSkill01). A pilot at 0.5 therefore holds a course for about
            // 1030 to 1120 calls, and a perfect pilot for 30 to 120.
            if (timeToChangeCourse <= 0 || course == Vector3.zero)
            {
                // set new evasive course

                timeToChangeCourse = UnityEngine.Random.Range(30f, 120f) + 2000 * (1 - ai.PilotSkill01);

                if (course == Vector3.zero)
                {
                    course = MakeEvasiveCourse();
                }
                else
                {
                    // if we're slow, mostly keep the current course; otherwise change course more
                    float f = ai.Steering.getVelocityRelativeToVelocityLimit() < 0.8 ? 0.95f : 0.5f;
                    // Lerp weights the old course by f, so 0.95 keeps 95% of it and 0.5 averages
                    // the old and new directions.
                    course = Vector3.Lerp(MakeEvasiveCourse(), course, f);
                }

                courseReached = false;
            }

            // stay on course
            if (!courseReached)
            {
                if (ReachCourse(course))
                {
                    courseReached = true;
                }
            }
            else
            {
                // add some randomness so we don't fly on a perfectly straight line
                if (UnityEngine.Random.value <= ai.PilotSkill01)
                {
                    // Integer Random.Range excludes its upper bound. Range(1, 100) is above 80 in
                    // 19 of 99 cases, and Range(1, 3) gives 1 or 2 with equal chance. Each axis
                    // rolls separately, and only after the pilot passes the skill roll.
                    if (UnityEngine.Random.Range(1, 100) > 80)
                    {
                        //turn left or right?
                        if (UnityEngine.Random.Range(1, 3) == 2)
                        {
                            ai.Steering.turnLeft(1f, false);
                        }
                        else
                        {
                            ai.Steering.turnRight(1f, false);
                        }
                    }

                    if (UnityEngine.Random.Range(1, 100) > 80)
                    {
                        //pitch up or down?
                        if (UnityEngine.Random.Range(1, 3) == 2)
                        {
                            ai.Steering.pitchDown(1f, false);
                        }
                        else
                        {
                            ai.Steering.pitchUp(1f, false);
                        }
                    }

                    if (UnityEngine.Random.Range(1, 100) > 80)
                    {
                        //roll left or right?
                        if (UnityEngine.Random.Range(1, 3) == 2)
                        {
                            ai.Steering.rollLeft(1f);
                        }
                        else
                        {
                            ai.Steering.rollRight(1f);
                        }
                    }
                }
            }

            ai.Steering.goForward(1f);
            
            // Pilots below 0.15 skill never afterburn. Otherwise Random.value × 0.5 ≤ skill always
            // holds from 0.5 upward and holds half the time at 0.25. The decoy roll below uses the
            // same odds.
            if (ai.PilotSkill01 >= 0.15f && UnityEngine.Random.value * 0.5f <= ai.PilotSkill01)
            {
                ai.Steering.afterburn(GetAfterburnerSetting());
            }
            else
            {
                ai.Steering.afterburn(0);
            }

            timeToChangeCourse--;

            if (targetAsMissile != null && UnityEngine.Random.value * 0.5f <= ai.PilotSkill01)
            {
                ai.Steering.LaunchDecoyIfPossible();
            }
        }

        /// <summary>
        /// Gives full afterburner when a tracked missile has a TimeToTarget of 3 or less, or when
        /// speed is below 90% of the velocity limit. Otherwise it is off.
        /// </summary>
        private float GetAfterburnerSetting()
        {
            if (targetAsMissile != null)
            {
                if (targetAsMissile.TimeToTarget <= 3)
                {
                    return 1;
                }
            }

            if (ai.Steering.getVelocityRelativeToVelocityLimit() < 0.9f)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Draws random unit vectors until one lies within 90 degrees of the direction away from
        /// the target, so the result points into the hemisphere facing away. About half of all
        /// draws pass, so two are needed on average. With no target, any direction is returned.
        /// </summary>
        protected virtual Vector3 MakeEvasiveCourse()
        {
            if (target == null)
            {
                return UnityEngine.Random.onUnitSphere;
            }
            
            var opposite = -ai.transform.Towards(target.transform);

            Vector3 ret;
            
            do
            {
                ret = UnityEngine.Random.onUnitSphere;
            } while (Vector3.Angle(ret, opposite) > 90); // we want a course that leads away from the enemy

            return ret;
        }

        /// <summary>
        /// Gives the course to the autopilot, and reports success only when the course lies nearly
        /// dead ahead (local z above 0.98) and the normalized velocity differs from forward by a
        /// vector longer than 0.9. For unit vectors that is about 54 degrees. A zero velocity
        /// normalizes to zero, which gives length 1 and therefore success.
        /// </summary>
        private bool ReachCourse(Vector3 worldDirection)
        {
            ai.Steering.autopilotCourse = worldDirection;

            if (ai.transform.InverseTransformDirection(worldDirection).z > 0.98) //only evade, when not in a steep turn
            {
                var courseAlignment = ai.GetComponentInChildren<Rigidbody>().velocity;
                courseAlignment = courseAlignment.normalized - ai.transform.forward;
                return (courseAlignment.magnitude > 0.9); // not exact
            }

            return false;
        }
    }
}
