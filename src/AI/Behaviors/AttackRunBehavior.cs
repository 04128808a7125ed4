/*
 * Flies a timed attack pass against a target that is at least 50 units away, firing guns and
 * launching missiles when the aim is close enough. TrySpawn picks the target through ai.FindTarget
 * with that distance filter, attaches the component and records the start time. Start then seeds a
 * random aim error. Each OnUpdate steers toward the target, shrinks that error as the aim settles,
 * and decides on guns and missiles from deflection, range and pilot skill. IsComplete ends the run
 * after 10 seconds, on losing the target, or on an obstacle; OnComplete ceases fire, clears the
 * autopilot and throttle, and rerolls the error.
 */
using System;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public class AttackRunBehavior : AIBehavior
    {
        /// <summary>
        /// The targeting filter rejects candidates nearer than this, so a run starts with room to
        /// approach.
        /// </summary>
        private const float BEGIN_ATTACK_RUN_MIN_DISTANCE = 50.0f;
        /// <summary>
        /// This is the run length in seconds of Time.time, and InitAimError also uses it as the
        /// radius of the random aim error sphere.
        /// </summary>
        private const float MAX_ATTACK_RUN_TIME = 10.0f;
        protected float beginTime;
        /// <summary>
        /// The random aim offset. It is scaled by (1 - skill) before aiming, and reduced each time
        /// the aim settles.
        /// </summary>
        private Vector3 baseAimError;
        /// <summary>
        /// The Time.time of the last error reduction, which limits reductions to one per second.
        /// </summary>
        private float lastAimAdjustment;

        protected KnownObject targetShip;
        protected ShipAI ai;


        /// <summary>
        /// Returns null when bdai is not a ShipAI or no target passes the filter. The fields are
        /// set right after AddComponent; the aim error is seeded later, in Start.
        /// </summary>
        public static AttackRunBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            if (!(bdai is ShipAI ai))
            {
                return null;
            }

            var target = ai.FindTarget(TargetingFilter(ai));
            ai.trace(typeof(AttackRunBehavior), "TrySpawn target = " + (target?.DebugName ?? "null"));
            if (target == null)
            {
                return null;
            }

            var newBehavior = ai.gameObject.AddComponent<AttackRunBehavior>();
            newBehavior.targetShip = target;
            newBehavior.ai = ai;
            newBehavior.beginTime = Time.time;
            return newBehavior;
        }

        void Start()
        {
            this.baseAimError = InitAimError();
            this.lastAimAdjustment = Time.time;
        }

        private static Vector3 InitAimError()
        {
            // A random point inside a sphere of radius 10.
            return UnityEngine.Random.insideUnitSphere * MAX_ATTACK_RUN_TIME;
        }


        public static Func<KnownObject, bool> TargetingFilter(ShipAI ai)
        {
            return (KnownObject t) => ai.transform.DistanceTo(t) >= BEGIN_ATTACK_RUN_MIN_DISTANCE;
        }

        public override void OnUpdate()
        {
            Attack();
        }

        public override bool IsComplete()
        {
            // For example, with beginTime 100 the run completes once Time.time exceeds 110.
            if (Time.time > this.beginTime + MAX_ATTACK_RUN_TIME)
            {
                ai.trace(this, "max attack run time exceeded");
                return true;
            }

            // A ghost position or lost orientation counts as a lost target, just as a missing or
            // destroyed radar target does.
            if (this.targetShip == null
                || this.targetShip.GhostPosition.HasValue
                || this.targetShip.IsOrientationLost
                || this.targetShip.RadarTarget == null || this.targetShip.RadarTarget.IsDestroyed)
            {
                ai.trace(this, "complete because target lost or destroyed");
                return true;
            }

            if ((bool)ai.FindObstacleBetweenUsAndTarget(targetShip.RadarTarget.transform))
            {
                ai.trace(this, "breaking because of obstacle");
                return true;
            }

            return false;
        }

        public override void OnComplete()
        {
            this.baseAimError = InitAimError();
            this.ai.Guns.CeaseFire(recursive: true);
            this.ai.Guns.StopLaunchingMissile();
            this.ai.Steering.autopilotCourse = null;
            this.ai.Steering.stopGoingForward();
        }

        public override int Priority()
        {
            return ai.AttackPriority();
        }

        public override string Name => $"Attacking {this.targetShip.RadarTarget.name}";

        private void Attack()
        {
            // Missile launch is stopped at the start of every update and restarted below only when
            // this frame's conditions hold.
            ai.Guns.StopLaunchingMissile();
            // Only an Acquired target is attacked; otherwise the guns cease fire and nothing else
            // changes this frame.
            if (targetShip == null || targetShip.CurrentStatus != DetectionStatus.Acquired)
            {
                ai.trace(this, "no target, giving up.");
                this.ai.Guns.CeaseFire(recursive: true);
                return;
            }

            var target = targetShip.RadarTarget.transform;
            ai.Targeting.Target = targetShip;

            // The direction is in the ship's local space, so z < 0 means the target is behind. The
            // ship then only turns toward it without firing.
            var absoluteDirection = ai.transform.LocalTowards(targetShip.EffectivePosition);
            ai.trace(this, $"direction to target {absoluteDirection}");
            if (absoluteDirection.z < 0)
            {
                ai.trace(this, $"Not facing target, using autopilot ");
                ai.Steering.autopilotCourse = ai.transform.Towards(targetShip.EffectivePosition);
                this.ai.Guns.CeaseFire(recursive: true);
                return;
            }

            // Weak points are aimed at only when pilot skill is 0.25 or more and IgnoreWeakPoints
            // is off; otherwise the radar target's own transform is used.
            if (!ai.IgnoreWeakPoints && ai.PilotSkill01 >= 0.25f)
            {
                target = ai.FindPotentialWeakPoint(this.targetShip);
            }

            // Worked example: baseAimError (4,0,0) at skill 0.75 gives wrongness (1,0,0). Closing
            // 50 units faster than the target gives a factor of 0.5, so diff is (0.5,0,0) and
            // initialError is (1.5,0,0). At a speed difference of zero or less, diff is zero; at
            // 100 or more, the error doubles.
            var wrongness = baseAimError * (1.0f - ai.PilotSkill01);

            var diff = wrongness * Mathf.Clamp01(OurSpeedRelativeToTarget() / 100f);
            var initialError = wrongness + diff;

            var calcResult = ai.Guns.CalculateAimingPoint(target, initialError);
            var deflection = calcResult.deflection;

            // Once deflection is 0.1 or less and a second has passed, the base error halves for
            // skill above 0.5 or drops to 75% otherwise, so the aim tightens over the run.
            if (deflection.magnitude <= 0.1f
                && this.lastAimAdjustment + 1f <= Time.time)
            {
                baseAimError *= ((ai.PilotSkill01 > 0.5f) ? 0.5f : 0.75f);
                this.lastAimAdjustment = Time.time;
            }

            ai.trace(this, $"zeroing-in on {target.name} with {deflection}");

            // The ship keeps thrusting while out of range or slower than the target; otherwise it
            // stops accelerating.
            if (!calcResult.isInRange || OurSpeedRelativeToTarget() < 0.0f)
            {
                ai.trace(this, $"closing in");
                ai.Steering.autopilotCourse = ai.transform.Towards(targetShip.EffectivePosition);
                ai.Steering.goForward();
            }
            else
            {
                ai.trace(this, $"not closing in");
                ai.Steering.stopGoingForward();
            }

            if (calcResult.isInRange)
            {
                // In range, this replaces the course set above so the guns point at the predicted
                // position. Guns fire once deflection is within 5.
                ai.Steering.autopilotCourse = ai.Guns.transform.Towards(calcResult.targetPredictedPosition);
                if (deflection.magnitude <= 5f)
                {
                    ai.trace(this, "firing");
                    ai.Guns.Fire(true);
                    if (ai.Guns.MissileToFire != null)
                    {
                        // Random.value * 0.5 spans 0 to 0.5, so skill 0.25 launches a dumb-fire
                        // missile about half the time, and skill 0.5 or more nearly always does.
                        if (ai.Guns.MissileToFire.MissileData.IsDumbFire && UnityEngine.Random.value * 0.5f < ai.PilotSkill01)
                        {
                            ai.Guns.LaunchMissile();
                        }
                    }
                }
            }
            else
            {
                ai.trace(this, "not firing");
                ai.Guns.CeaseFire(recursive: true);
                if (ai.Guns.MissileToFire != null)
                {
                    if (ai.Guns.MissileToFire.MissileData.IsDumbFire)
                    {
                        ai.Guns.StopLaunchingMissile();
                    }
                }
            }

            // When no missile is selected, the next one is picked so guided launches can still
            // happen this frame.
            var missile = ai.Guns.MissileToFire;
            if (missile == null)
            {
                ai.Guns.SelectNextMissile();
                missile = ai.Guns.MissileToFire;
            }

            if (missile != null)
            {
                // Guided missiles pass the same skill roll, using <=. A missile needing lock
                // launches only at full lock strength. A fire-and-forget missile launches when the
                // aim transform, possibly a weak point, is within its MaxRange.
                if (!missile.MissileData.IsDumbFire && UnityEngine.Random.value * 0.5f <= this.ai.PilotSkill01)
                {
                    if (missile.MissileData.lockOnStrengthNeededToLaunch > 0.0f && this.ai.Guns.MissileLockStrength01 >= 1.0f)
                    {
                        ai.Guns.LaunchMissile();
                    }

                    if (missile.MissileData.IsFireAndForget && missile.MaxRange() >= target.DistanceTo(this.ai))
                    {
                        ai.Guns.LaunchMissile();
                    }
                }
            }
        }

        /// <summary>
        /// This is the difference of speed magnitudes, not a relative velocity. It is positive
        /// whenever we move faster, whatever the directions.
        /// </summary>
        private float OurSpeedRelativeToTarget() => this.ai.Rigidbody.velocity.magnitude - this.targetShip.RadarTarget.GetComponent<Rigidbody>().velocity.magnitude;
    }
}
