/*
 * Aligns the ship with its warp target, brings it to full normal speed, then computes a landing
 * point short of the target. It enters warp once speed and power are ready. Each update recomputes
 * the course toward the target's effective position and throttles up once the ship is roughly
 * aligned. Only in near-perfect alignment at top speed does it set WarpDestination and check
 * readiness. Losing the target drops back to standby, which also ends power stockpiling for warp.
 */
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using UnityEngine;
using UnityExtensions;
using LORVEVEX.Utility;
using LORVEVEX.Controllers;
using LORVEVEX.Effects;
using UnityEngine.Assertions;

namespace LORVEVEX.WarpStates
{
    public class WarpStatePreparing : WarpState
    {
        public Vector3 WarpDestination { get; set; }

        public WarpStatePreparing(Steering steering) : base(steering)
        {
        }

        public override void update()
        {
            if (steering.warpTarget == null)
            {
                switchToStandby();
                return;
            }
            
            // Targets closer than 2000 are not warped to: target and course are cleared and a
            // WarpAbortedEvent raised, and the next update then finds no target and switches to
            // standby.
            if (Vector3.Distance(steering.transform.position, steering.warpTarget.EffectivePosition) < 2000)
            {
                steering.warpTarget = null;
                steering.autopilotCourse = null;
                onWarpStateEvent(new WarpAbortedEvent());
                return;
            }
            
            steering.autopilotCourse =
                (steering.warpTarget.EffectivePosition - steering.transform.position).normalized;
            // The course is a unit vector and InverseTransformDirection ignores scale, so
            // localCourse.z is the cosine of the angle from forward: 0.95 is about 18 degrees,
            // 0.999999 about 0.08 degrees.
            var localCourse = steering.transform.InverseTransformDirection(steering.autopilotCourse.Value);
            if (localCourse.z > 0.95f)
            {
                steering.goForward(1);
            }
            if (localCourse.z > 0.999999f && steering.maxSpeed - steering.calcForwardSpeed() < 1f)
            {
                steering.goForward(1);
                // The landing point lies along the ship's forward axis, so it is only meaningful
                // once the ship points at the target, which the alignment test above ensures.
                WarpDestination = calculateLandingPoint();
                if (steering.IsEnoughSpeedForWarp() && steering.IsPowerSystemReadyForWarp())
                {
                    switchToInWarp();
                }
            }
        }

        private Vector3 calculateLandingPoint()
        {
            // First match wins: a nonzero preferred landing distance on a SphereOfInfluence;
            // otherwise a SphereCollider radius plus 1000, pushed further out near a
            // GravitySource; otherwise 90% of the sphere-of-influence radius; otherwise 1000 short
            // of the target.
            var sphereOfInfluence = steering.warpTarget.RadarTarget.GetComponent<SphereOfInfluence>();
            var distanceToTarget = Vector3.Distance(steering.transform.position, steering.warpTarget.EffectivePosition);
            if (sphereOfInfluence != null && sphereOfInfluence.preferredWarpLandingDistance.isNotNearZero())
            {
                return steering.transform.TransformPoint(new Vector3(0f, 0f,
                    distanceToTarget - sphereOfInfluence.preferredWarpLandingDistance));
            }

            var sphereCollider = steering.warpTarget.RadarTarget.GetComponent<SphereCollider>();
            if (sphereCollider != null)
            {
                // Uses the collider's local z scale, so a radius of 2000 scaled by 3 counts as
                // 6000; at distance 50000 the ship lands 43000 ahead, 7000 short of the center.
                var radius = sphereCollider.radius * sphereCollider.transform.localScale.z;
                var destination = steering.transform.TransformPoint(new Vector3(0f, 0f,
                                                         distanceToTarget - radius - 1000f));
                var gravitySource = steering.warpTarget.RadarTarget.GetComponent<GravitySource>();
                if (gravitySource != null)
                {
                    // With a gravity source, the destination above is discarded and the search
                    // starts from that same radius plus 1000.
                    return adjustDestinationForGravity(gravitySource, distanceToTarget, radius + 1000f);
                }
                return destination;
            }
            
            if (sphereOfInfluence != null)
            {
                return steering.transform.TransformPoint(new Vector3(0f, 0f,
                                                         distanceToTarget - sphereOfInfluence.radius * 0.9f));
            }
            
            return steering.transform.TransformPoint(new Vector3(0f, 0f,
                                                     distanceToTarget - 1000f));
        }

        private Vector3 adjustDestinationForGravity(GravitySource gravitySource, float distanceToCenter, float surfaceDistance)
        {
            var result = steering.transform.TransformPoint(new Vector3(0f, 0f, distanceToCenter - surfaceDistance));
            // The test is written as !(x > 0.2), so a NaN gForce also accepts the point; otherwise
            // each step moves the landing point 1000 further from the target, toward the ship.
            if (!(steering.gForce(gravitySource, result) > 0.2f))
            {
                return result;
            }
            return adjustDestinationForGravity(gravitySource, distanceToCenter, surfaceDistance + 1000f);
        }

        public override void switchToExitingWarp()
        {
            
        }

        public override void switchToInWarp()
        {
            if (steering.GetComponent<PlayerShip>() != null)
            {
                TacticalWarpStatusDialog.Instance.Hide();
            }
            steering.leaveOrbit();
            steering.autopilotCourse = (WarpDestination - steering.transform.position).normalized; 
            steering.GetComponent<PowerSystem>().EnterWarp();
            // The InWarp state is installed before EnterWarpEvent is raised on this instance, so
            // handlers already see it in steering.warpState.
            steering.warpState = new WarpStateInWarp(steering, WarpDestination);
            var warpFlash = steering.GetComponentInChildren<WarpFlash>();
            if (warpFlash != null)
            {
                warpFlash.flash();
            }
            onWarpStateEvent(new EnterWarpEvent());
        }

        public override void switchToPreparing()
        {
            
        }

        public override void switchToStandby()
        {
            // Releases the stockpiling that the standby state starts when it switches to
            // preparing.
            steering.GetComponent<PowerSystem>().EndStockpilingForWarp();
            steering.warpState = new WarpStateStandby(steering);
            onWarpStateEvent(new WarpAbortedEvent()); 
        }

        public override string getLabel()
        {
            return "Preparing for warp";
        }

        public override void CancelTacticalWarp()
        {
            // A cancel during preparation aborts straight to standby, with the same power release
            // and WarpAbortedEvent.
            switchToStandby();
        }

        public override void RequestTacticalWarp()
        {
            
        }
    }
}
