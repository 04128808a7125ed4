/*
 * Drives the ship through warp. Each update it measures the distance from the warp origin, derives
 * a speed from it, and pushes the Rigidbody at that speed along the forward axis. Near the
 * destination it hands over to the exiting state. Speed ramps up linearly over the first
 * warpAccelerationDistance, holds at warpMaxSpeed, then ramps down linearly over the last
 * warpAccelerationDistance. A tactical warp keeps moving the landing point ahead while the path is
 * clear and the request is not cancelled. For the player ship, the warp fraction also drives the
 * starfield alpha and the camera warp effect.
 */
using LORVEVEX.Effects;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityExtensions;
using LORVEVEX.Utility;

namespace LORVEVEX.WarpStates
{
    public class WarpStateInWarp : WarpState
    {
        /// <summary>
        /// Distances are measured from this point, so it must move with any universe recentering,
        /// or distanceCovered would jump.
        /// </summary>
        private Vector3 warpOrigin;

        private float distanceCovered;
        private float distanceTotal;

        private bool warpExitSoundPlayed;
        private bool endAcceleratingEventEmitted;
        private bool beginDeceleratingEventEmitted;

        private bool isTacticalWarp;
        private bool isTacticalWarpCancelled;

        CenterOfTheUniverse centerOfTheUniverse;

        private float distanceLeft
        {
            get { return distanceTotal - distanceCovered; }
        }

        public WarpStateInWarp(Steering steering, Vector3 warpDestination) : base(steering)
        {
            distanceTotal = Vector3.Distance(steering.transform.position, warpDestination);
            warpOrigin = steering.transform.position;

            // Hooks the recenter event so warpOrigin follows world shifts; switchToExitingWarp
            // detaches the handler again.
            EntityManagers.Instance.CenterOfTheUniverseObservable.Subscribe(coi =>
            {
                centerOfTheUniverse = coi;
                coi.RaiseUniverseRecenterEvent += OnUniverseRecenterEvent;
            });
        }

        private void OnUniverseRecenterEvent(object sender, Vector3 offset)
        {
            // Recentering shifts world positions, so the origin is moved by the same offset to
            // keep its distance to the ship unchanged.
            warpOrigin += offset;
        }

        public override void update()
        {
            // While a tactical warp is requested and 1.25 times warpAccelerationDistance ahead is
            // clear, the landing point is pushed forward so that exactly warpAccelerationDistance
            // remains, and the strict less-than test below never starts the slowdown.
            if (isTacticalWarp && !isTacticalWarpCancelled &&
                steering.IsPathClearForWarp(steering.transform.position +
                                            steering.transform.forward * steering.warpAccelerationDistance * 1.25f))
            {
                UpdateLandingPoint();   
            }

            // After a cancel, the landing point keeps moving until acceleration has finished, so
            // the ship reaches full speed before the total is frozen and the slowdown over the
            // last warpAccelerationDistance begins.
            if (isTacticalWarpCancelled &&
                !endAcceleratingEventEmitted)
            {
                UpdateLandingPoint();
            }

            // Straight-line distance from the origin, recomputed every update rather than
            // accumulated from velocity.
            distanceCovered = Vector3.Distance(steering.transform.position, warpOrigin);

            var warpSpeed = calculateWarpSpeed();
            
            // Leaving warp needs both conditions: being inside the final deceleration zone and
            // having slowed to maxSpeed or less.
            if (distanceLeft < steering.warpAccelerationDistance && warpSpeed <= steering.maxSpeed)
            {
                switchToExitingWarp();
            }
            else
            {
                // Share of top warp speed from 0 to 1, used for the visual effects and the
                // end-of-acceleration test.
                var warpFraction = warpSpeed / steering.warpMaxSpeed;
                steering.GetComponent<Rigidbody>().velocity =
                    steering.transform.TransformDirection(Vector3.forward) * warpSpeed;

                if (steering.GetComponent<Controllers.PlayerShip>() != null)
                {
                    EntityManagers.Instance.Starfield.SetColor(new Color(1,1,1,warpFraction));    
                }

                var camera = EntityManagers.Instance.starshipCameraControl.Camera;
                if (camera != null)
                {
                    if (steering.GetComponent<Controllers.PlayerShip>() != null)
                    {
                        var cameraEffect = camera.GetComponent<WarpCameraEffect>();
                        if (cameraEffect != null)
                        {
                            cameraEffect.intensity01 = warpFraction;
                            cameraEffect.treshold = 0.2f;
                        }
                    }
                }

                // warpFraction becomes exactly 1 once calculateWarpSpeed is capped by Mathf.Min,
                // and the 0.001 tolerance catches that; the flag limits the event to one emission.
                if (!endAcceleratingEventEmitted && (warpFraction - 1f).isNearZero())
                {
                    onWarpStateEvent(new EndWarpAccelerationEvent());
                    endAcceleratingEventEmitted = true;
                }

                if (!beginDeceleratingEventEmitted &&
                    distanceLeft < steering.warpAccelerationDistance)
                {
                    onWarpStateEvent(new BeginWarpDecelerationEvent());
                    beginDeceleratingEventEmitted = true;
                }
            }
        }

        private float calculateWarpSpeed()
        {
            // The 700 head start makes the first update already move: with
            // warpAccelerationDistance 7000 and warpMaxSpeed 10000, distanceCovered 0 gives 10000
            // × 700 / 7000 = 1000, and from 6300 on the result is capped at 10000.
            float distance = distanceCovered + 700;

            // The acceleration case is tested first, so inside the first warpAccelerationDistance
            // the deceleration ramp is not used even when little distance is left.
            if (distanceCovered < steering.warpAccelerationDistance)
            {
                return Mathf.Min(
                    Mathf.Max(steering.warpMaxSpeed * (distance / steering.warpAccelerationDistance),
                        steering.maxSpeed), steering.warpMaxSpeed);
            }

            if (distanceLeft < steering.warpAccelerationDistance)
            {
                if (!warpExitSoundPlayed && steering.warpEndSound != null)
                {
                    steering.warpEndSound.Play(5000);
                    warpExitSoundPlayed = true;
                }

                // Linear slowdown to zero at the destination: with the same numbers, 3500 left
                // gives 5000, and once the result reaches maxSpeed or less, update switches to
                // exiting warp.
                return steering.warpMaxSpeed * (distanceLeft / steering.warpAccelerationDistance);
            }

            return steering.warpMaxSpeed;
        }

        public override void switchToExitingWarp()
        {
            // Leaves the ship moving forward at its normal top speed rather than at the last warp
            // speed.
            steering.GetComponent<Rigidbody>().velocity =
                steering.transform.TransformDirection(Vector3.forward) * steering.maxSpeed;
            steering.autopilotCourse = null;
            steering.warpTarget = null;

            var camera = EntityManagers.Instance.starshipCameraControl.Camera;
            if (camera != null)
            {
                var cameraEffect = camera.GetComponent<WarpCameraEffect>();
                if (cameraEffect != null)
                {
                    cameraEffect.intensity01 = null;
                    cameraEffect.treshold = null;
                }
            }
            
            steering.warpState = new WarpStateExitingWarp(steering);

            if (centerOfTheUniverse != null)
            {
                // Detaching stops later recenter events from reaching this finished state.
                centerOfTheUniverse.RaiseUniverseRecenterEvent -= OnUniverseRecenterEvent;
            }
        }

        public override void switchToInWarp()
        {
            
        }

        public override void switchToPreparing()
        {
            
        }

        public override void switchToStandby()
        {
            
        }

        public override string getLabel()
        {
            return "In warp";
        }

        public override void CancelTacticalWarp()
        {
            isTacticalWarpCancelled = true;
        }

        public override void RequestTacticalWarp()
        {
            isTacticalWarp = true;
        }

        public void UpdateLandingPoint()
        {
            // The new total is the current distance from the origin plus one
            // warpAccelerationDistance, so distanceLeft becomes exactly warpAccelerationDistance.
            distanceTotal = Vector3.Distance(warpOrigin, steering.transform.position) + steering.warpAccelerationDistance;
        }
    }
}
