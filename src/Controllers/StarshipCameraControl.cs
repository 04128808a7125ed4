/*
 * Drives the player's camera and lets the player switch which ship is controlled. Start subscribes
 * to the player ship stream, and each new ship clears the steering target and picks the camera
 * offset. Update re-acquires the Steering when it is cleared and handles input: cycling camera
 * mode, switching ships, toggling internal and external view. In internal view it copies the
 * ship's main camera. Update also sets targetIsPresent, which gates FixedUpdate. FixedUpdate
 * places the external camera for padlock, chase or free mode. SwitchTarget moves AI, Targeting and
 * PlayerShip enablement from the old ship to the new one.
 */
using System.Linq;
using System.Collections.Generic;
using LORVEVEX.AI;
using LORVEVEX.LORVEVEXInputSystem;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.Utility;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Common;
using UnityExtensions;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;

namespace LORVEVEX.Controllers {
    public class StarshipCameraControl : MonoBehaviour {

        /// <summary>
        /// Cycled in Update in enum order, starting from padlock.
        /// </summary>
        private CameraMode cameraMode = CameraMode.PADLOCK;

        [FormerlySerializedAs("cameraTargetOffset")]
        [SerializeField]
        private Vector3 defaultCameraTargetOffset;
        /// <summary>
        /// Its y component scales the padlock candidate offsets, and its magnitude sets the chase
        /// distance from the ship.
        /// </summary>
        private Vector3 cameraTargetOffset;

        /// <summary>
        /// True lets FixedUpdate place the camera; false makes Update copy the ship's main camera.
        /// </summary>
        private bool isExternal;
        
        private Vector3 prevMousePosition = Vector3.zero;

        private Steering targetSteering;
        public GameObject Target => targetSteering != null ? targetSteering.gameObject : null;

        public Camera Camera => GetComponentInChildren<Camera>();

        /// <summary>
        /// targetPadlockOffset is the goal chosen each physics step; currentPadlockOffset eases
        /// toward it.
        /// </summary>
        private Vector3 targetPadlockOffset;
        private int targetPadlockOffsetIndex;
        private Vector3 currentPadlockOffset;

        private Vector2 freeCameraOffset;

        private bool targetIsPresent;

        private RaycastHit hitInfo;

        /// <summary>
        /// Starts as an empty subscription so OnDestroy can dispose it even if Start never ran.
        /// </summary>
        private System.IDisposable playerShipSubscription = EmptySubscription.Instance;
        private PlayerShip playerShip;
        
        // Use this for initialization
        private void Start() {
            playerShipSubscription = EntityManagers.Instance.PlayerShipObservable.Subscribe(ps => {
                playerShip = ps;
                // Clearing the steering makes the next Update re-acquire the ship and snap the
                // camera into place.
                targetSteering = null;
                if (ps == null) return;
                Vector3 newCamTargetOffset = ps.GetComponent<Steering>().ExternalCameraOffset;
                // A zero ExternalCameraOffset means the ship has none, so the default is used.
                cameraTargetOffset = newCamTargetOffset == Vector3.zero ? defaultCameraTargetOffset : newCamTargetOffset;
            });
        }
        
        private void OnDestroy() {
            playerShipSubscription.Dispose();
        }

        private bool ShouldIgnoreInput => playerShip != null && playerShip.ShouldIgnoreInput;

        private void Update() {
            targetIsPresent = Target != null;
            
            if (targetSteering == null) {
                // find new target
                if (playerShip == null) return; // most probably dead right now (so it's off duty)
                // look for a starship component
                targetSteering = playerShip.GetComponent<Steering>();
                if (targetSteering) {
                    isExternal = targetSteering.isStarship;
                    // TransformVector applies the ship's rotation and scale to the offset before
                    // adding it to the ship's position.
                    transform.position = targetSteering.transform.position +targetSteering.transform.TransformVector(cameraTargetOffset);
                    transform.LookAt(targetSteering.transform.position);
                } else return; // no steering component == nothing to steer
            }
            // When input is ignored, mode and ship switches are skipped, but the camera still
            // follows.
            bool ignore = ShouldIgnoreInput;
            if (!ignore) {
                if (RootLogic.Player.GetButtonDown(ATWI.Action.ChangeCamera)) {
                    // The index wraps: with n enum values, index n-1 goes back to 0. The cast
                    // expects values 0 to n-1.
                    int i = ((int) cameraMode + 1) % System.Enum.GetValues(typeof(CameraMode)).Length;
                    cameraMode = (CameraMode) i;
                    freeCameraOffset = Vector2.zero;
                    SystemMessageContainer.NewMessage(CameraModeName(cameraMode) + " camera");
                }
                if (RootLogic.Player.GetButtonDown(ATWI.Action.ChangeShip)) {
                    // rotate through all active ships
                    ChangeToNextShip(false, false);
                    // Returning skips the rest of this frame, including the mouse update and the
                    // internal-camera copy; the new ship is followed from the next frame.
                    return;
                } else if (RootLogic.Player.GetButtonDown(ATWI.Action.ChangeToTurret)) {
                    ChangeToNextShip(true, false);
                    return;
                } else if (RootLogic.Player.GetButtonDown(ATWI.Action.ChangeShipDontTouchAI)) {
                    ChangeToNextShip(false, true);
                    return;
                } else if (RootLogic.Player.GetButtonDown(ATWI.Action.ChangeToTurretDontTouchAI)) {
                    ChangeToNextShip(true, true);
                    return;
                } else if (RootLogic.Player.GetButtonDown(ATWI.Action.TogglePadlock)) {
                    // Reached only when no ship-switch action fired this frame, because of the
                    // else-if chain.
                    isExternal = !isExternal;
                    SystemMessageContainer.NewMessage(isExternal ? "External view" : "Internal view");
                }
                if (cameraMode == CameraMode.FREE) {
                    if (!EntityManagers.Instance.SceneLogic.MouseSteeringEnabled) {
                        // Skipped while mouse steering is on, since the mouse then steers the
                        // ship. The pixel delta is scaled by frame time.
                        freeCameraOffset += (Input.mousePosition.WithoutZ() - prevMousePosition.WithoutZ()) * Time.deltaTime;
                    }
                }
            }
            
            // Updated even while input is ignored, so no jump builds up for when input resumes.
            prevMousePosition = Input.mousePosition;

            var mainCamera = targetSteering.MainCamera;
            if (!isExternal && mainCamera != null) {
                var cameraTransform = mainCamera.transform;
                transform.position = cameraTransform.position;
                transform.rotation = cameraTransform.rotation;
            }
        }

        /// <summary>
        /// Snapshot of a ship's control components, fetched once; any of them may be null.
        /// PlayerShip is settable so SwitchTarget can store a component it adds.
        /// </summary>
        private class StarshipComponents {
            public StarshipComponents(GameObject starship) {
                Steering = starship.GetComponent<Steering>();
                Targeting = starship.GetComponent<Targeting>();
                AIShip = starship.GetComponent<ShipAI>();
                PlayerShip = starship.GetComponent<PlayerShip>();
                PowerSystem = starship.GetComponent<PowerSystem>();
                Go = starship;
            }
            public Steering Steering { get; }
            public Targeting Targeting { get; }
            public ShipAI AIShip { get; }
            public PlayerShip PlayerShip { get; set; } // may create one if absent
            public GameObject Go { get; }
            public PowerSystem PowerSystem { get; }
        }
        
        private void ChangeToNextShip(bool includeTurrets, bool dontTouchAI) {
            Steering nextTarget;
            // Only enabled steerings count, and stationary ones only when turrets are included.
            var ships = FindObjectsOfType<Steering>().Where(s => s.enabled).Where(s => includeTurrets || !s.isStationary).ToArray();
            if (ships.Length == 0) return;
            if (Target == null) {
                nextTarget = ships[0];
            } else {
                // Find current and get the next from the array.
                var current = Target.GetComponent<Steering>();
                // Walks to the current ship and takes the next one, e.g. [A, B, C]: B gives C, C
                // gives A. A current ship missing from the list also gives A.
                System.Collections.IEnumerator enumerator = ships.GetEnumerator();
                bool found;
                do {
                    found = enumerator.MoveNext();
                } while (found && (Steering) enumerator.Current != current);
                nextTarget = found && enumerator.MoveNext() ? (Steering) enumerator.Current : ships[0];
            }
            if (nextTarget != null) {
                SwitchTarget(nextTarget.gameObject, dontTouchAI);
            }
        }

        private void SwitchTarget(GameObject nextTarget, bool dontTouchAI) {
            Debug.Log("Switching control to " + nextTarget.name);
            // The old snapshot is taken before targetSteering changes.
            StarshipComponents oldControl = Target == null ? null : new StarshipComponents(Target);
            StarshipComponents newControl = new StarshipComponents(nextTarget);
            // Aborts before any enablement changes, so a failed switch leaves both ships as they
            // were.
            if (newControl.Steering == null) {
                Debug.LogError("Cannot switch to " + nextTarget.name + " as it has no steering component");
                return;
            }
            // -------
            // AI Ship
            if (oldControl != null) {
                // The old ship returns to AI unless dontTouchAI, but its Targeting is always
                // switched off. Each controlled ship is expected to have Targeting.
                if (oldControl.AIShip != null && !dontTouchAI) {
                    oldControl.AIShip.enabled = true;
                }
                oldControl.Targeting.enabled = false;
            }
            if (newControl.AIShip != null && !dontTouchAI) {
                newControl.AIShip.enabled = false;
            }
            newControl.Targeting.enabled = true;
            // ---------
            // Playership
            if (!newControl.PlayerShip) {
                // With dontTouchAI, the enabled states of the PlayerShip components are left as
                // they are below.
                newControl.PlayerShip = newControl.Go.AddComponent<PlayerShip>();
            }
            newControl.Steering.autopilotCourse = null;
            if (!dontTouchAI) {
                if (oldControl != null) {
                    oldControl.PlayerShip.enabled = false;
                }
                newControl.PlayerShip.enabled = true;
            }
            targetSteering = nextTarget.GetComponent<Steering>();
            // The view resets per ship: starships start external.
            isExternal = newControl.Steering.isStarship;
            string dhmsg = dontTouchAI ? " (no touch AI)" : "";
            SystemMessageContainer.NewMessage("Switch to " + targetSteering.name + dhmsg);
        }

        private void FixedUpdate() {
            if (!targetIsPresent) return;

            if (isExternal) {
                if (cameraMode == CameraMode.PADLOCK || cameraMode == CameraMode.CHASE) {

                    // Padlock tracking needs padlock mode, a locked target and a starship; chase
                    // mode always follows the ship's forward direction.
                    var runWithTargeting = cameraMode != CameraMode.CHASE && Target.GetComponent<Targeting>().Target != null && targetSteering.isStarship;
                    Vector3 cameraTargetCenterOffset;

                    if (runWithTargeting) {

                        // Candidate offsets along the camera's up axis at multiples of offset y,
                        // tried in the order +1, +2, +4, +3, +5, then -1 to -5. With y = 2, the
                        // first candidate is 2 units up.
                        List<Vector3> frameCorners = new List<Vector3>();
                        frameCorners.Add(transform.TransformVector((1f * Vector3.up * 1f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((1f * Vector3.up * 2f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((1f * Vector3.up * 4f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((1f * Vector3.up * 3f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((1f * Vector3.up * 5f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((-1f * Vector3.up * 1f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((-1f * Vector3.up * 2f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((-1f * Vector3.up * 3f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((-1f * Vector3.up * 4f * cameraTargetOffset.y)));
                        frameCorners.Add(transform.TransformVector((-1f * Vector3.up * 5f * cameraTargetOffset.y)));

                        var tgt = Target.GetComponent<Targeting>().Target.EffectivePosition;

                        foreach (Vector3 corner in frameCorners) {
                            // The first candidate whose 100-unit ray toward the target does not
                            // hit the ship is chosen. If all are blocked, the previous
                            // targetPadlockOffset stays.
                            bool hitSomething = Physics.Raycast(transform.position + corner - currentPadlockOffset, transform.Towards(tgt), out hitInfo, 100);
                            bool isSelfHit = hitSomething ? hitInfo.transform.allParents().Contains(Target.transform) : false;

                            if (!(hitSomething && isSelfHit)) {
                                targetPadlockOffset = corner;
                                break;
                            }
                        }

                        // Places the camera behind the ship on the line to the target, at distance
                        // |offset|, e.g. offset (0, 2, -10) gives about 10.2.
                        cameraTargetCenterOffset = -cameraTargetOffset.magnitude * Target.transform.Towards(tgt);
                        transform.LookAt(tgt, Target.transform.up);
                    } else {

                        targetPadlockOffset = transform.TransformVector((1f * Vector3.up * 1f * cameraTargetOffset.y));
                        cameraTargetCenterOffset = -cameraTargetOffset.magnitude * Target.transform.forward;

                        // Looks at a point far ahead along the ship's nose, with the ship's up, so
                        // the view follows heading and roll.
                        transform.LookAt(Target.transform.position + Target.transform.forward * 10000f, Target.transform.up);
                    }

                    // Moves 2 × deltaTime of the remaining gap each step. Inside FixedUpdate,
                    // deltaTime is the fixed step, e.g. 0.02 gives 4%.
                    currentPadlockOffset = Vector3.Lerp(currentPadlockOffset, targetPadlockOffset, 2 * Time.deltaTime);
                    transform.position = Target.transform.position + cameraTargetCenterOffset + currentPadlockOffset;

                } else if (cameraMode == CameraMode.FREE) {
                    // Mouse and camera-axis input are combined into yaw in x and pitch in y, each
                    // scaled by the step time.
                    Vector2 currentMouseOffset =  MouseLook.GetDelta(0.3f) * (64 * Time.deltaTime);
                    currentMouseOffset += new Vector2(RootLogic.Player.GetAxis(ATWI.Action.CameraYaw), RootLogic.Player.GetAxis(ATWI.Action.CameraPitch)) * (100 * Time.deltaTime);

                    // Negative y means upward input pitches the camera up.
                    transform.Rotate(-currentMouseOffset.y, currentMouseOffset.x, 0);
                    // Re-aiming along its own forward with the ship's up removes roll from the
                    // free camera.
                    transform.LookAt(transform.position + transform.forward * 10000, Target.transform.up);
                    
                    // Orbits the ship: the offset is rotated by the camera's rotation.
                    transform.position = Target.transform.position + (transform.rotation * cameraTargetOffset);
                }
            }

        }

        private string CameraModeName(CameraMode cm) {
            switch (cm) {
                case CameraMode.FREE:
                    return "Free";
                case CameraMode.CHASE:
                    return "Chase";
                case CameraMode.PADLOCK:
                    return "Padlock";
            }

            // Fallback for any value not listed above.
            return "Unknown";
        }
    }
}
