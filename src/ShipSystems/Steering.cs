/*
 * Flies one ship. Throttle, strafe and afterburner inputs are stored in moveControls and
 * afterburnControl, and FixedUpdate turns them into forces measured against a moving reference
 * frame. Rotation comes from manual calls, mouse look, or a PID-driven autopilot that Update runs
 * every frame. The power system calls ConsumePower, which sets engineSatisfaction and
 * afterburnPower; FixedUpdate then uses those to scale thrust. Coroutines refresh the nearest
 * sphere of influence and any vendor in range, while equipment grid events keep the thruster and
 * warp coil references current. LateStart fills powerSystem at the end of the first frame, so the
 * warp members that use it need that frame to have passed.
 */
using System;
using System.Collections;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using LORVEVEX.WarpStates;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityExtensions;

namespace LORVEVEX.ShipSystems {
    /// <summary>
    /// As a PowerConsumer it is asked for its per-tick demand and then given a share of power. As a
    /// debounce poster it sends the HUD messages for fuel and decoys.
    /// </summary>
    public class Steering : MonoBehaviour, PowerConsumer, SystemMessageWithDebouncePoster {
        #region FIELDS: Inspector

        /// <summary>
        /// Start throws when the object has a PlayerShip and this is unset.
        /// </summary>
        [FormerlySerializedAs("_mainCamera"), SerializeField]
        private Transform mainCamera;

        /// <summary>
        /// fuelLeft starts at this value and Refuel restores it; RelativeFuelLeft divides by it.
        /// </summary>
        [SerializeField] private float fuelCapacity;

        [SerializeField] private Vector3 externalCameraOffset;
        [SerializeField] private AI.NavCamera navCamera;
        [SerializeField] private Transform orbitHelperPrefab;
        /// <summary>
        /// When non-zero, effectiveEngineThrottle returns this value instead of throttle times
        /// engineSatisfaction.
        /// </summary>
        [SerializeField] private float throttleOverride;

        [Header("Decoys")]
        [SerializeField] private ParticleSystem decoyEmitter;
        [SerializeField] private float decoyPower;
        /// <summary>
        /// Seconds added to Time.time after each launch to set nextDecoyLaunchTime.
        /// </summary>
        [SerializeField] private float decoyCooldown;
        /// <summary>
        /// The count set at Start and by RefillDecoys; DecoysToRefill is measured from it.
        /// </summary>
        [SerializeField] private int initialDecoyCount;
        /// <summary>
        /// Returned from GetPowerSystemPriority.
        /// </summary>
        public int steeringPowerPriority;
        /// <summary>
        /// Start defaults this to the ship transform. When it is a separate transform, yaw turns
        /// the ship and pitch turns only this element.
        /// </summary>
        public Transform pitchElement;
        /// <summary>
        /// While set, Update only runs autopilot rotation, FixedUpdate applies no forces, and
        /// IsInOrbit reports true.
        /// </summary>
        public bool isStationary;

        [SerializeField] private ShipClass shipClass;

        public AudioSource warpEndSound;
        /// <summary>
        /// Set to zero at the start of each FixedUpdate that passes the stationary and thruster
        /// checks. accelerate then adds to it the same vectors it passes to AddForce.
        /// </summary>
        public Vector3 effectiveAcceleration;

        private float nextDecoyLaunchTime;
        private int decoysLeft;

        private PIDController pidController;

        private Rigidbody myRigidbody;
        /// <summary>
        /// x is strafe (positive pushes toward -right, i.e. left), y is vertical, and z is throttle
        /// (positive forward, negative reverse).
        /// </summary>
        private Vector3 moveControls;
        private float afterburnControl;
        /// <summary>
        /// A value from 0 to 1, written by ConsumePower as the smaller of the granted power and
        /// fuel fractions. It scales main forward and reverse thrust.
        /// </summary>
        private float engineSatisfaction;
        /// <summary>
        /// A value from 0 to 1, written by ConsumePower. It scales afterburner thrust and blends
        /// inertiaCompensatorPower; it stays 0 whenever the afterburner was not powered or fuelled.
        /// </summary>
        private float afterburnPower;
        /// <summary>
        /// forwardWarpStateEvents compares this against warpState by reference to detect a new
        /// state object.
        /// </summary>
        private WarpState previousWarpState;
        /// <summary>
        /// Set by rollLeft and cleared at the end of every Update.
        /// </summary>
        private float currentRollPower;
        private OrbitHelper orbitHelper;
        /// <summary>
        /// Update checks this flag. IsInOrbit and referenceBodyOrOribtHelper instead compare
        /// orbitHelper against null.
        /// </summary>
        private bool orbitHelperPresent;

        // Cached stuff
        private SphereOfInfluence referenceBody;

        /// <summary>
        /// Refreshed every 1.5 seconds by vendorSearch.
        /// </summary>
        private EquipmentVendor vendorInRange;
        private TurretPitchLimiter[] turretPitchLimiters;
        private float fuelLeft;
        private Guns myGuns;
        /// <summary>
        /// Dismissed once toggleWarpToTarget succeeds in setting a target.
        /// </summary>
        private ToastMessage currentlyShownCannotWarpMessage;
        private IDisposable playerShipSub;
        /// <summary>
        /// True only while PlayerShipObservable's latest value is this same game object.
        /// </summary>
        private bool isSteeredByPlayer;
        /// <summary>
        /// Both stay null when no such component is fitted, which is why most readers use
        /// null-conditionals and fall back to 0.
        /// </summary>
        [CanBeNull] private ThrusterComponent thrusterComponent;
        [CanBeNull] private WarpcoilComponent warpcoilComponent;
        private PowerSystem powerSystem;
        /// <summary>
        /// The rigidbody mass captured in Awake.
        /// </summary>
        private float shipDryMass;
        /// <summary>
        /// A latch so "Fuel low!" is posted once per drain below 20%; Refuel clears it.
        /// </summary>
        private bool fuelLowMessageShown;

        #endregion


        #region METHODS & PROPERTIES: State
        
        /// <summary>
        /// Raised only when the reference body really changes, carrying the new body, which may be
        /// null.
        /// </summary>
        public event EventHandler<SphereOfInfluence> RaiseReferenceBodyChange;
        public event EventHandler<int> RaiseDecoyCountChanged;

        /// <summary>
        /// Camera location for when the ship is focused in the camera
        /// </summary>
        public Vector3 ExternalCameraOffset => externalCameraOffset;

        /// <summary>
        /// A world-space direction; null turns the autopilot off. Any manual rotation with force
        /// above 0.1 clears it.
        /// </summary>
        public Vector3? autopilotCourse { get; set; } 
        public float AutopilotHeadingError => GetAutopilotHeadingError();
        
        /// <summary>
        /// Relays events from whichever warp state is current; see forwardWarpStateEvents.
        /// </summary>
        public event EventHandler<WarpStateEvent> RaiseWarpStateEvent;
        /// <summary>
        /// Start sets it to standby.
        /// </summary>
        public WarpState warpState { get; set; }
        public KnownObject warpTarget { get; set; }

        /// <summary>
        /// True for every state other than standby and preparing, so exiting warp still counts as
        /// warping.
        /// </summary>
        public bool isWarping => !(warpState is WarpStateStandby) && !(warpState is WarpStatePreparing);
        public Transform MainCamera => mainCamera;
        
        /// <summary>
        /// Sums the generation rate of every generator in powerSystem and passes the total on; it
        /// needs LateStart to have assigned powerSystem.
        /// </summary>
        public float warpMaxSpeed {
            get {
                return CalculatePracticalMaxWarpSpeed(
                    warpcoilComponent, powerSystem.Generators.SumOrZero(g => g.OwnerComponent.PowerGenerator().GenerationRate)
                );
            }
        }

        /// <summary>
        /// Distance from initiating a warp to being fully up to speed, or decelerating
        /// a warp to being at 0 speed.
        /// </summary>
        public float warpAccelerationDistance => warpcoilComponent?.warpAccelerationDistance() ?? 0;

        /// <summary>
        /// Zero when no thruster is fitted.
        /// </summary>
        public float maxSpeed => thrusterComponent?.MaxSpeed ?? 0;

        /// <summary>
        /// Mathf.Lerp clamps its factor to 0..1. For example, normal power 10, afterburner power 4
        /// and afterburnPower 0.5 give 7.
        /// </summary>
        public float inertiaCompensatorPower => Mathf.Lerp(
            thrusterComponent?.InertiaCompensatorPower ?? 0,
            thrusterComponent?.AfterburnerInertiaCompPower ?? 0,
            afterburnPower);

        /// <summary>
        /// Covers both a stationary ship and one with a live orbit helper.
        /// </summary>
        public bool IsInOrbit => isStationary || orbitHelper != null;
        public int DecoysLeft => decoysLeft;
        public int DecoysToRefill => initialDecoyCount - decoysLeft;
        public InstantOptional<Guns> MyGuns => InstantOptional<Guns>.FromNullable(myGuns);
        public EquipmentVendor VendorInRange => vendorInRange;
        public NavCamera NavCamera => navCamera;

        public bool IsWarpCapable => warpcoilComponent != null;

        /// <summary>
        /// Float.MaxValue without a coil makes every distance check fail. With an acceleration
        /// distance of 5000 the minimum is 5000*2+1000 = 11000.
        /// </summary>
        public float MinimalWarpDistance {
            get {
                if (!IsWarpCapable) return float.MaxValue;
                return warpcoilComponent.warpAccelerationDistance() * 2 + 1000f;
            }
        }

        public float DecoyPower => decoyPower;

        public float FuelToRefill => fuelCapacity - fuelLeft;
        public float FuelLeft => fuelLeft;
        public float RelativeFuelLeft => fuelLeft / fuelCapacity;
        public float FuelCapacity => fuelCapacity;
        public float ShipDryMass => shipDryMass;
        public float SystemMessageDebounceTime => 3;
        /// <summary>
        /// ResetDecoysMessageDebounceTime sets this to 0.
        /// </summary>
        public float CurrentSystemMessageDebounceTime { get; set; }
        public ShipClass ShipClass => shipClass;
        /// <summary>
        /// Any class other than FIGHTER counts.
        /// </summary>
        public bool isStarship => shipClass != ShipClass.FIGHTER;

        /// <summary>
        /// Satisfies the interface's gameObject member with the MonoBehaviour's own game object.
        /// </summary>
        GameObject SystemMessageWithDebouncePoster.gameObject => base.gameObject;

        /// <summary>
        /// Caches components found on this object, plus the dry mass and the guns, before any Start
        /// runs.
        /// </summary>
        void Awake() {
            turretPitchLimiters = GetComponents<TurretPitchLimiter>();
            pidController = GetComponent<PIDController>();
            shipDryMass = GetDryMass();
            myGuns = FindMyGuns();
        }

        void Start() {
            // The subscription is disposed in OnDestroy.
            playerShipSub = EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip);
            fuelLeft = fuelCapacity;
            if (GetComponent<PlayerShip>() != null && mainCamera == null)
                throw new InvalidOperationException("steering main camera is not set for " + name);
            // Falls back to the nearest rigidbody found in the parents when this object has none.
            myRigidbody = GetComponent<Rigidbody>();
            if (myRigidbody == null)
                myRigidbody = transform.GetYoungestComponentInParents<Rigidbody>();

            warpState = new WarpStateStandby(this);
            if (pitchElement == null)
                pitchElement = transform;
            // After registration the power system calls CurrentPowerRequirement and ConsumePower
            // on this object.
            if (GetComponent<PowerSystem>() != null)
                GetComponent<PowerSystem>().RegisterConsumer(this);
            StartCoroutine(updateReferenceBody());
            StartCoroutine(vendorSearch());

            var grids = GetComponent<EquipmentGrids>();
            if (grids != null) {
                grids.RaiseComponentAddedEvent += OnComponentAdded;
                grids.RaiseComponentRemovedEvent += OnComponentRemoved;
                // Replays components that are already fitted, because the added event only reports
                // later additions.
                grids.Components.ForEach(c => OnComponentAdded(null, c));
            }

            decoysLeft = initialDecoyCount;
            StartCoroutine(LateStart());
        }

        /// <summary>
        /// Returns 0 when FindComponent finds no rigidbody.
        /// </summary>
        public float GetDryMass() {
            return transform.FindComponent<Rigidbody>().Select(rb => rb.mass).OrElse(0);
        }

        /// <summary>
        /// Waits for the end of the first frame, then rescans the grid so the first thruster and
        /// first coil in Components are the ones used. Only after this is powerSystem assigned.
        /// </summary>
        IEnumerator LateStart() {
            yield return new WaitForEndOfFrame();
            GetComponentsFromEquipmentGrid();
            powerSystem = GetComponent<PowerSystem>();
        }

        /// <summary>
        /// Undoes the subscriptions and registration made in Start.
        /// </summary>
        void OnDestroy() {
            if (playerShipSub != null) playerShipSub.Dispose();
            if (GetComponent<PowerSystem>() != null)
                GetComponent<PowerSystem>().UnregisterConsumer(this);
            if (GetComponent<EquipmentGrids>() != null) {
                GetComponent<EquipmentGrids>().RaiseComponentAddedEvent -= OnComponentAdded;
                GetComponent<EquipmentGrids>().RaiseComponentRemovedEvent -= OnComponentRemoved;
            }
        }

        void Update() {
            if (isStationary) {
                HandleAutopilotCourse();
                return;
            }

            // While warping, strafe is zeroed and throttle forced to full forward every frame,
            // overwriting whatever the player set.
            if (isWarping) {
                moveControls.x = moveControls.y = 0;
                moveControls.z = 1;
            }

            if (isSteeredByPlayer) {
                // Stretches the starfield by a tenth of the velocity only for the player's ship,
                // and only before the exit phase.
                EntityManagers.Instance.Starfield.StretchVector = isWarping
                    && !(warpState is WarpStateExitingWarp)
                    ? myRigidbody.velocity * 0.1f : Vector3.zero;
            }

            if (orbitHelperPresent) {
                // A helper whose body no longer matches the current reference body is destroyed.
                if (!orbitHelper.referenceBody.Equals(referenceBody)) {
                    Destroy(orbitHelper.gameObject);
                    orbitHelperPresent = false;
                }
                else {
                    // Otherwise the helper is placed 10 units along the orbit direction and given
                    // orbital velocity, so that measurements relative to it follow the orbit.
                    orbitHelper.transform.position = transform.position +
                                                     10 * StartOrbit.orbitDirection(referenceBody.transform.position,
                                                               transform.position);
                    orbitHelper.Rigidbody.velocity = StartOrbit.orbitVelocity(referenceBody.transform.position,
                        transform.position, referenceBody.Rigidbody.mass);
                }
            }

            // The state updates first, so a state it switches to gets its events hooked up within
            // the same frame.
            warpState.update();
            forwardWarpStateEvents();

            HandleAutopilotCourse();
            // Roll power is cleared here, after any roll calls made earlier in the frame.
            currentRollPower = 0;
        }

        private void OnNextPlayerShip(PlayerShip nextPlayerShip) {
            if (nextPlayerShip == null) {
                isSteeredByPlayer = false;
                return;
            }

            isSteeredByPlayer = nextPlayerShip.gameObject == gameObject;
        }

        /// <summary>
        /// The course is converted into local space. Its x part drives yaw through the horizontal
        /// PID, and pitch follows only when the vertical error is larger than the horizontal one
        /// and the target lies ahead. For example, local (0.1, 0.5, 0.86) pitches, while a target
        /// behind (z &lt; 0) only yaws until it comes in front.
        /// </summary>
        void HandleAutopilotCourse() {
            if (autopilotCourse.HasValue) {
                var relativeCourse = transform.InverseTransformDirection(autopilotCourse.Value);
                if (relativeCourse.z < -.99) {
                    // V weird results if we tell it to go exactly opposite ways
                    relativeCourse.x++;
                }

                // isFromAutopilot is true so these turns do not clear autopilotCourse.
                turnRight(pidController.ComputeHorizontal(relativeCourse.x), true);
                if (pitchElement != transform) {
                    // A separate pitch element has its own frame, so the vertical error is
                    // measured there.
                    relativeCourse = pitchElement.InverseTransformDirection(autopilotCourse.Value);
                }

                if (Mathf.Abs(relativeCourse.x) < Mathf.Abs(relativeCourse.y) && relativeCourse.z > 0) {
                    pitchUp(pidController.ComputeVertical(relativeCourse.y), true);
                }
            }
            else if (pidController != null) {
                // Resets the accumulated PID state so a later course starts fresh.
                pidController.Reset();
            }
        }

        /// <summary>
        /// Hooks a new handler once for each new state object. The lambda re-raises the state's
        /// events as this Steering.
        /// </summary>
        void forwardWarpStateEvents() {
            if (warpState != previousWarpState) {
                previousWarpState = warpState;
                warpState.raiseWarpStateEvent +=
                    (sender, @event) => { RaiseWarpStateEvent?.Invoke(this, @event); };
            }
        }

        /// <summary>
        /// Forward speed along the ship's local z, minus the reference frame's local z velocity.
        /// For example, 120 forward with a body moving 20 forward gives 100.
        /// </summary>
        public float calcForwardSpeed() {
            var currentSpeed = transform.InverseTransformDirection(myRigidbody.velocity).z;

            var currentReferenceBody = referenceBodyOrOribtHelper();
            if (currentReferenceBody != null && currentReferenceBody.GetComponent<Rigidbody>() != null)
                currentSpeed -= transform.InverseTransformDirection(currentReferenceBody.GetComponent<Rigidbody>().velocity).z;

            return currentSpeed;
        }

        /// <summary>
        /// Returns 0 for a null target. With a reference frame it measures the target's speed
        /// against that frame; otherwise it measures against this ship's own velocity.
        /// </summary>
        public float CalcTargetSpeed(Rigidbody target) {
            if (target == null) return 0;
            return InstantOptional<SphereOfInfluence>.FromNullable(referenceBodyOrOribtHelper())
                .Select(soi => soi.GetComponent<Rigidbody>())
                .Select(refBody => (target.velocity - refBody.velocity).magnitude)
                .OrElseTake(() => (target.velocity - myRigidbody.velocity).magnitude);
        }

        /// <summary>
        /// Reads the nearest rigidbody in the parents and subtracts the reference frame's velocity
        /// when there is one.
        /// </summary>
        public Vector3 calcLocalVelocity() {
            var velocity = this.GetComponentInParent<Rigidbody>().velocity;

            var rBody = referenceBodyOrOribtHelper();
            if (rBody != null && rBody.GetComponent<Rigidbody>() != null)
                return velocity - rBody.GetComponent<Rigidbody>().velocity;

            return velocity;
        }

        /// <summary>
        /// Waits for the first frame so the sphere-of-influence registry is filled, then
        /// re-evaluates once per second for the component's lifetime.
        /// </summary>
        IEnumerator updateReferenceBody() {
            yield return new WaitForEndOfFrame();
            while (true) {
                ChangeReferenceBody(findReferenceBody());

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Picks the containing sphere of influence whose centre is closest, not the smallest one,
        /// and skips any sphere on this ship itself. For example, a star 300 away with radius
        /// 100000 wins over a planet 500 away with radius 1000.
        /// </summary>
        SphereOfInfluence findReferenceBody() {
            var minimalDistance = float.PositiveInfinity;
            SphereOfInfluence currentReferenceBody = null;

            foreach (var soi in EntityManagers.Instance.spheresOfInfluence.All()) {
                if (soi == GetComponent<SphereOfInfluence>()) continue;
                var distance = Vector3.Distance(transform.position, soi.transform.position);
                if (distance < soi.radius && distance < minimalDistance) {
                    minimalDistance = distance;
                    currentReferenceBody = soi;
                }
            }

            return currentReferenceBody;
        }

        /// <summary>
        /// Uses AddForce's default force mode, so values are forces scaled by mass. Each call also
        /// adds to effectiveAcceleration.
        /// </summary>
        void accelerate(Vector3 value) {
            effectiveAcceleration += value;
            myRigidbody.AddForce(value);
        }

        void FixedUpdate() {
            if (isStationary || thrusterComponent == null) return;
            effectiveAcceleration = Vector3.zero;

            // Deep warp applies no thrust and no compensation, leaving effectiveAcceleration at
            // zero.
            if (warpState is WarpStateInWarp) {
                return;
            }

            var myRB = GetComponent<Rigidbody>();
            var forwardSpeed = calcForwardSpeed();

            var maxSpeed = thrusterComponent.MaxSpeed;
            var maxSpeedReverse = thrusterComponent.MaxSpeedReverse;
            var acceleration = thrusterComponent.Acceleration;

            var afterburnerMaxSpeed = thrusterComponent.AfterburnerMaxSpeed;
            var afterburnerAcceleration = thrusterComponent.AfterburnerAcceleration;

            // The target speed minus the forward speed, doubled and clamped to -1..1. With
            // throttle 1, maxSpeed 100 and speed 99.8 it gives 0.4. Afterburn 0.5 with afterburner
            // max 200 targets 150. Throttle -1 with reverse max 30 at rest gives -60, clamped to
            // -1.
            var accelerationSatisfaction = Mathf.Clamp((
                (   // Effective "max speed"
                    afterburnControl > 0 ? maxSpeed + (afterburnerMaxSpeed - maxSpeed) * afterburnControl :
                    moveControls.z * (moveControls.z > 0 ? maxSpeed : maxSpeedReverse)
                ) - forwardSpeed
            ) * 2, -1, 1);

            if (moveControls.z > 0) {
                // A negative max speed removes the cap.
                if (forwardSpeed < maxSpeed || maxSpeed < 0) {
                    accelerate(accelerationSatisfaction * transform.forward.normalized
                                                        * acceleration.z
                                                        * engineSatisfaction);
                }
            }
            else if (moveControls.z < 0 && forwardSpeed > -1 * thrusterComponent.MaxSpeedReverse) {
                // Reverse thrust applies only while the ship is faster than -MaxSpeedReverse; the
                // negative satisfaction turns the forward vector backward.
                accelerate(accelerationSatisfaction * transform.forward.normalized
                                                    * acceleration.z
                                                    * engineSatisfaction);
            }
            
            // The afterburner pushes even with zero throttle, but gives nothing while
            // afterburnPower is 0.
            if (forwardSpeed < afterburnerMaxSpeed || afterburnerMaxSpeed < 0) {
                accelerate(afterburnControl * transform.forward.normalized * afterburnerAcceleration * afterburnPower);
            }
            // Positive x pushes toward -right, matching goLeft setting x to 1.
            accelerate(moveControls.x * -transform.right.normalized * acceleration.x);
            accelerate(moveControls.y * transform.up.normalized * acceleration.y);

            // The reference frame's velocity, or zero when there is no frame or the frame has no
            // rigidbody.
            var refBodySpeed = referenceBodyOrOribtHelper() == null
                  || referenceBodyOrOribtHelper().GetComponent<Rigidbody>() == null
                       ? Vector3.zero
                       : referenceBodyOrOribtHelper().GetComponent<Rigidbody>().velocity;

            var velocityDiff = myRB.velocity - refBodySpeed;

            // inertia compensator
            if (velocityDiff.magnitude < .1
                && moveControls.magnitude < .1f && afterburnControl.isNearZero()) {
                // Snaps to the frame's velocity when drift is under 0.1 and there is no input, and
                // skips compensation for that step.
                myRB.velocity = refBodySpeed;
                return;
            }

            var correctionDirection = velocityDiff.normalized;
            // The component-wise absolute difference between drift and facing. Drift along the
            // nose gives 0, so throttle is not fought; sideways drift (1,0,0) against forward
            // (0,0,1) gives 1.41, clamped to 1.
            var shipDirectionness = Mathf.Clamp01((correctionDirection.Abs() - transform.forward.Abs()).magnitude);

            // Don't patch longitudinal inertia if afterburning to ease navigation or free flight
            if (afterburnControl > 0) shipDirectionness *= 0.2f;

            // inertiaCompensatorPower is a velocity change per physics step, applied directly
            // rather than as a force.
            var inertiaCompensation = correctionDirection * (inertiaCompensatorPower * shipDirectionness);

            // Each axis is capped at the drift on that axis so compensation never overshoots. For
            // example, drift x 0.3 with compensation x 2 becomes 0.3.
            if (Math.Abs(inertiaCompensation.x) > Math.Abs(velocityDiff.x)) inertiaCompensation.x = velocityDiff.x;
            if (Math.Abs(inertiaCompensation.y) > Math.Abs(velocityDiff.y)) inertiaCompensation.y = velocityDiff.y;
            if (Math.Abs(inertiaCompensation.z) > Math.Abs(velocityDiff.z)) inertiaCompensation.z = velocityDiff.z;

            myRB.velocity -= inertiaCompensation;
        }

        /// <summary>
        /// Forward speed magnitude over max speed; 0 without a thruster or with max at or below 0.
        /// For example, 95/100 gives 0.95, just enough for IsEnoughSpeedForWarp.
        /// </summary>
        public float getVelocityRelativeToVelocityLimit() {
            var maxSpeed = thrusterComponent?.MaxSpeed ?? 0;
            if (maxSpeed <= 0) return 0;
            return GetComponent<Rigidbody>() != null ? Mathf.Abs(calcForwardSpeed()) / maxSpeed : 0;
        }

        public void goForward(float power = 1) {
            moveControls.z = power;
        }

        /// <summary>
        /// Clears the axis only if it still points this way, so releasing one key does not cancel
        /// the opposite key held since.
        /// </summary>
        public void stopGoingForward() {
            if (moveControls.z > 0)
                moveControls.z = 0;
        }

        public void goBack() {
            moveControls.z = -1;
        }

        public void stopGoingBack() {
            if (moveControls.z < 0)
                moveControls.z = 0;
        }

        /// <summary>
        /// Strafe left is positive x; goRight stores the negated power.
        /// </summary>
        public void goLeft() {
            moveControls.x = 1;
        }

        public void stopGoingLeft() {
            if (moveControls.x > 0)
                moveControls.x = 0;
        }

        public void goRight(float power = 1) {
            moveControls.x = -power;
        }

        public void stopGoingRight() {
            if (moveControls.x < 0)
                moveControls.x = 0;
        }

        public void goUp(float power = 1) {
            moveControls.y = power;
        }

        public void stopGoingUp() {
            if (moveControls.y > 0)
                moveControls.y = 0;
        }

        public void goDown(float power = 1) {
            moveControls.y = -power;
        }

        public void stopGoingDown() {
            if (moveControls.y < 0)
                moveControls.y = 0;
        }

        /// <summary>
        /// The mouse delta is scaled by the x and y turn rates and by frame time. Vertical movement
        /// is inverted into pitch, which goes to pitchElement when that is separate.
        /// </summary>
        public void MouseLook() {
            if (isWarping) return; // no turning during warp (for now)
            var turnRates = thrusterComponent?.TurnRates ?? Vector3.zero;
            var mouseMovement = (LORVEVEXInputSystem.MouseLook.GetDelta() * turnRates.WithoutZ()) * Time.deltaTime;
            var verticalLookRotation = (-1) * mouseMovement.y;
            var horizontalLookRotation = mouseMovement.x;

            if (pitchElement == transform) {
                gameObject.transform.Rotate(verticalLookRotation, horizontalLookRotation, 0);
            }
            else {
                gameObject.transform.Rotate(0, horizontalLookRotation, 0);
                pitchElement.Rotate(verticalLookRotation, 0, 0);
            }

            clampPitchIfNecessary();
        }

        /// <summary>
        /// Records the roll force for this frame and rotates about local forward; rollRight passes
        /// the negated power.
        /// </summary>
        public void rollLeft(float force = 1) {
            currentRollPower = force;
            genericRotate(getTurnRates().z, Vector3.forward, force);
        }

        public void rollRight(float power = 1) {
            rollLeft(-power);
        }

        /// <summary>
        /// Turning left is a negative rotation about up, so turnRight negates the force again.
        /// </summary>
        public void turnLeft(float force = 1, bool isFromAutopilot = false) {
            genericRotate(getTurnRates().y, Vector3.up, -force, isFromAutopilot);
        }

        public void turnRight(float force = 1, bool isFromAutopilot = false) {
            turnLeft(-force, isFromAutopilot);
        }

        public void pitchUp(float force = 1, bool isFromAutopilot = false) {
            genericRotate(getTurnRates().x, Vector3.right, -force, isFromAutopilot);
        }

        Vector3 getTurnRates() {
            return thrusterComponent?.TurnRates ?? Vector3.zero;
        }

        /// <summary>
        /// Pitch rotates pitchElement and every other axis rotates the ship. The clamp caps the
        /// rate at the turn-rate limit, so force 2 with limit 60 still turns 60 degrees per second.
        /// Manual input above 0.1 drops the autopilot course.
        /// </summary>
        void genericRotate(float limit, Vector3 axis, float force = 1, bool isFromAutopilot = false) {
            Transform rotationElement = axis == Vector3.right ? pitchElement : transform;
            var multiplier = force * limit;

            rotationElement.Rotate(Mathf.Clamp(multiplier, -limit, limit) * Time.deltaTime * axis);
            if (!isFromAutopilot && Mathf.Abs(force) > 0.1f) {
                autopilotCourse = null;
            }

            if (Math.Abs(axis.x) > 0f) {
                clampPitchIfNecessary();
            }
        }

        public void pitchDown(float force = 1, bool isFromAutopilot = false) {
            pitchUp(-force, isFromAutopilot);
        }

        /// <summary>
        /// Lets each turret pitch limiter pull the pitch back into its range after a rotation.
        /// </summary>
        void clampPitchIfNecessary() {
            foreach (var pitchLimiter in turretPitchLimiters) {
                pitchLimiter.limitPitch();
            }
        }

        public void resetStrafeControls() {
            moveControls.x = moveControls.y = 0;
        }

        public void resetThrottle() {
            moveControls.z = 0;
        }

        /// <summary>
        /// Unlike the other resets, this also zeroes the afterburner.
        /// </summary>
        public void resetAllInput() {
            moveControls = Vector3.zero;
            afterburnControl = 0;
        }


        public void afterburn(float value) {
            afterburnControl = value;
        }

        public float getThrottle() {
            return moveControls.z;
        }

        #region Methods required by Powerconsumer interface

        /// <summary>
        /// The engine draw at the current throttle plus the afterburner draw, both as per-tick
        /// amounts.
        /// </summary>
        public float CurrentPowerRequirement(float totalPowerSystemCapacity) {
            return PowerConsumedByEnginesPerTick() + PowerConsumedByAfterburnerPerTick();
        }

        /// <summary>
        /// Engines are served first and the afterburner gets only the leftover. The return value is
        /// the power actually used. For example, engine need 2 with 1.5 offered gives grantedPower
        /// 0.75 and uses 1.5, leaving nothing for the afterburner.
        /// </summary>
        public float ConsumePower(float powerAmount, float totalPowerSystemCapacity) {
            if (thrusterComponent == null) return 0;

            var powerConsumedByEngines = PowerConsumedByEnginesPerTick();
            var powerConsumption = powerAmount >= powerConsumedByEngines ? powerConsumedByEngines : powerAmount;
            // When the engines need no power, the grant counts as full (1) rather than dividing by
            // zero.
            var grantedPower = powerConsumedByEngines == 0 ? 1 : Mathf.Clamp01(powerAmount / powerConsumedByEngines);

            // Fuel is charged for the smaller of the absolute throttle and the granted power
            // fraction. Zero throttle therefore needs no fuel and gives grantedFuel 1.
            var fuelNeed = thrusterComponent.FuelConsumptionAtFullPower * Mathf.Min(Mathf.Abs(moveControls.z), grantedPower) / 30f;
            var grantedFuel = fuelNeed == 0 ? 1 : Mathf.Clamp01(fuelLeft / fuelNeed);
            engineSatisfaction = Mathf.Min(grantedPower, grantedFuel);

            // Fuel never drops below zero, even when the need exceeds what is left.
            fuelLeft = Mathf.Max(0, fuelLeft - fuelNeed);
            if (!fuelLowMessageShown && RelativeFuelLeft < 0.2f)
            {
                // PostSystemMessage triggers a debounce
                // we need to do the actual warning only when we really didn't indicate and burned fuel to less than 20%
                ((SystemMessageWithDebouncePoster) this).PostSystemMessage("Fuel low!", true);
                fuelLowMessageShown = true;
            }

            // The afterburner runs only when the full-tick fuel need is available, power is left
            // over and afterburn input is positive. Otherwise afterburnPower drops to 0.
            var fuelNeedAB = thrusterComponent.AfterburnerFuelConsumption * afterburnControl / 30f;
            var powerLeft = powerAmount - powerConsumption;

            if (fuelLeft >= fuelNeedAB && powerLeft > 0 && afterburnControl > 0) {
                var powerConsumedByAfterburner = PowerConsumedByAfterburnerPerTick();
                var abPowerConsumption =
                    powerLeft < powerConsumedByAfterburner ? powerLeft : powerConsumedByAfterburner;
                // The fraction of afterburner demand that was met; for example, a need of 1 with
                // 0.25 left over gives 0.25. Fuel is then charged in proportion to that fraction.
                afterburnPower = powerConsumedByAfterburner == 0 ? 1 : Mathf.Clamp01(abPowerConsumption / powerConsumedByAfterburner);

                powerConsumption += abPowerConsumption;

                fuelLeft = Mathf.Max(0,
                    fuelLeft - thrusterComponent.AfterburnerFuelConsumption * afterburnPower / 30f);
            }
            else {
                afterburnPower = 0;
            }

            return powerConsumption;
        }

        private float PowerConsumedByEnginesPerTick() {
            // Falls back to 0 through ?? when no thruster is fitted.
            return thrusterComponent?.PowerDrainAtThrottle(moveControls.z) / 30f ?? 0;
        }

        private float PowerConsumedByAfterburnerPerTick() {
            // Zero or negative afterburn input draws nothing.
            if (!(afterburnControl > 0)) return 0;
            return (thrusterComponent?.AfterburnerPowerDrain ?? 0) * afterburnControl / 30f;
        }

        public int GetPowerSystemPriority() {
            return steeringPowerPriority;
        }

        #endregion


        /// <summary>
        /// Runs only outside orbit, with a reference body that allows orbiting. The new helper
        /// takes the body's display name and becomes the velocity frame through
        /// referenceBodyOrOribtHelper.
        /// </summary>
        public void enterOrbit() {
            if (!IsInOrbit && referenceBody != null && referenceBody.GetComponent<SphereOfInfluence>().canBeOrbited) {
                var helper = Instantiate(orbitHelperPrefab);
                orbitHelper = helper.GetComponent<OrbitHelper>();
                orbitHelperPresent = true;
                orbitHelper.referenceBody = referenceBody;
                orbitHelper.gameObject.AddComponent<NamedObject>().displayName =
                    referenceBody.GetComponent<NamedObject>().displayName;
            }
        }

        /// <summary>
        /// The helper's body is made the reference body again before the helper is destroyed.
        /// </summary>
        public void leaveOrbit() {
            if (IsInOrbit) {
                ChangeReferenceBody(orbitHelper.referenceBody);
                Destroy(orbitHelper.gameObject);
                orbitHelperPresent = false;
            }
        }

        /// <summary>
        /// Skips the event when the body is unchanged, so listeners see only real transitions.
        /// </summary>
        private void ChangeReferenceBody(SphereOfInfluence newBody) {
            if (referenceBody == newBody) return;
            referenceBody = newBody;
            RaiseReferenceBodyChange?.Invoke(this, newBody);
        }

        public void ToggleOrbit(bool postSystemMessage = false) {
            if (IsInOrbit) {
                if (postSystemMessage) SystemMessageContainer.NewMessage("Leaving orbit");
                leaveOrbit();
            }
            else {
                if (postSystemMessage) SystemMessageContainer.NewMessage("Entering orbit");
                enterOrbit();
            }
        }

        /// <summary>
        /// While orbiting, the helper's sphere of influence replaces the body, so speeds are
        /// measured against the moving orbit point.
        /// </summary>
        public SphereOfInfluence referenceBodyOrOribtHelper() {
            return orbitHelper == null ? referenceBody : orbitHelper.GetComponent<SphereOfInfluence>();
        }

        /// <returns>Current G force acting upon the ship.</returns>
        public float gForce() {
            // Zero without a reference body or when that body has no GravitySource.
            if (referenceBody != null) {
                var gravitySource = referenceBody.GetComponent<GravitySource>();
                if (gravitySource != null) return gForce(gravitySource, transform.position);
            }

            return 0;
        }

        /// <returns>G force acting upon the ship at a given location.</returns>
        public float gForce(GravitySource source, Vector3 position) {
            // Zero without a thruster. It uses the plain inertia compensator power, not the
            // afterburner blend.
            if (thrusterComponent == null) return 0;
            var selfMass = GetComponent<Rigidbody>().mass;
            return source.GForceAt(position, selfMass, thrusterComponent.InertiaCompensatorPower);
        }

        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
        void assertNotStationary() {
        }

        /// <summary>
        /// True when the ship has no pitch limiter.
        /// </summary>
        public bool canTurnTowards(Vector3 position) {
            var pitchLimiter = GetComponent<TurretPitchLimiter>();
            return pitchLimiter == null || pitchLimiter.canTurnTowards(position);
        }

        /// <summary>
        /// Sets course to what the given camera is pointing at.
        /// </summary>
        public void setCourseFromCamera(Camera cam) {
            if (isWarping) return; // no steering during warp
            // The ray through the viewport centre gives the camera's forward direction as the new
            // course. Strafe is cleared so it does not pull against the turn.
            var ray = cam.ViewportPointToRay(new Vector3(.5f, .5f));
            autopilotCourse = ray.direction;
            moveControls.x = moveControls.y = 0;
        }

        /// <summary>
        /// Does nothing once in warp or while exiting. A set target is cleared as a toggle-off.
        /// Otherwise the target must pass every check below, in order, before it is stored.
        /// </summary>
        public void toggleWarpToTarget() {
            if (warpState is WarpStateInWarp || warpState is WarpStateExitingWarp) return;
            if (warpTarget != null) {
                warpTarget = null;
                return;
            }

            if (!IsWarpCapable) return;
            // Requires a Targeting component on the ship.
            var target = GetComponent<Targeting>().Target;
            if (target == null) {
                ShowCannotWarpMessage("Select a target");
                return;
            }

            var targetEffectivePosition = CalculateWarpLandingPoint(target);
            // Measured to the landing point rather than the target's centre.
            if (Vector3.Distance(targetEffectivePosition, transform.position) < MinimalWarpDistance) {
                ShowCannotWarpMessage("Target too close.");
                return;
            }

            var targetedPlanet = target.RadarTarget.GetComponent<Planet>();
            var targetedSoi = target.RadarTarget.GetComponent<SphereOfInfluence>();
            // Warping to a non-planet sphere of influence is refused while the ship is already
            // inside it.
            if (targetedPlanet == null && targetedSoi != null && targetedSoi.isPointInside(transform.position)) {
                ShowCannotWarpMessage("Target too close.");
                return;
            }

            if (SpecialConditions.SpecialConditionsForPoint(transform.position).Any(sc => sc.forbidWarp)) {
                ShowCannotWarpMessage("There is something in the way.");
                return;
            }

            if (!IsPathClearForWarp(targetEffectivePosition)) {
                ShowCannotWarpMessage("There is something in the way.");
                return;
            }

            // Clears any earlier refusal toast once the warp is accepted.
            if (currentlyShownCannotWarpMessage != null)
                currentlyShownCannotWarpMessage.Dismiss();

            warpTarget = target;
        }

        public bool IsPathClearForWarp(Vector3 destination) {
            return IsPathClearForWarp(transform.position, destination);
        }

        /// <summary>
        /// A path counts as clear only when the finder reports NO_OBSTACLE.
        /// </summary>
        public bool IsPathClearForWarp(Vector3 startingPoint, Vector3 destination) {
            return FindObstacleForWarp(startingPoint, destination).result ==
                   ObstacleResult.NO_OBSTACLE;
        }

        /// <summary>
        /// Passes the ship's mass and current compensator power to the finder.
        /// </summary>
        private WarpObstacleResult FindObstacleForWarp(Vector3 startingPoint, Vector3 destination) {
            return WarpObstacleFinder.FindObstacleForWarp(
                transform, startingPoint, destination,
                myRigidbody.mass, inertiaCompensatorPower
            );
        }

        public WarpObstacleResult FindObstacleForWarp(Vector3 destination) {
            return FindObstacleForWarp(transform.position, destination);
        }

        /// <summary>
        /// Turns instantly, with no turn-rate limit or pitch clamping.
        /// </summary>
        public void cheatLookAt(Vector3 targetWorldPosition) {
            if (pitchElement == transform) {
                transform.LookAt(targetWorldPosition, transform.up);
            }
            else {
                LookAtWithPitchElement(targetWorldPosition);
            }
        }

        public float effectiveEngineThrottle() {
            if (throttleOverride == 0) return getThrottle() * engineSatisfaction;
            return throttleOverride;
        }

        /// <summary>
        /// Each normalized component is used as an angle in radians. That is close to the true
        /// angle for small offsets: a target 30 degrees off has x = 0.5, which turns 28.6 degrees.
        /// </summary>
        void LookAtWithPitchElement(Vector3 targetWorldPosition) {
            var relativeNormalizedTarget = transform.InverseTransformPoint(targetWorldPosition).normalized;
            var pitchElementNormalizedTarget = pitchElement.InverseTransformPoint(targetWorldPosition).normalized;
            transform.Rotate(0, relativeNormalizedTarget.x * Mathf.Rad2Deg, 0);
            pitchElement.Rotate(-pitchElementNormalizedTarget.y * Mathf.Rad2Deg, 0, 0);
        }

        void ShowCannotWarpMessage(string reason) {
            currentlyShownCannotWarpMessage = ToastMessage.Show("Cannot Warp", reason, null);
        }

        /// <summary>
        /// Waits one frame, then rescans every 1.5 seconds for the component's lifetime.
        /// </summary>
        IEnumerator vendorSearch() {
            yield return new WaitForEndOfFrame();

            while (true) {
                vendorInRange = DoFindVendor().OrDefault;
                yield return new WaitForSeconds(1.5f);
            }
        }

        /// <summary>
        /// Returns the first active vendor whose radius reaches the ship, not the nearest one.
        /// </summary>
        Optional<EquipmentVendor> DoFindVendor() {
            return InstantOptional<EquipmentVendor>.FromNullable(EntityManagers.Instance.vendors
                .All().FirstOrDefault(vendor => vendor.isActiveAndEnabled
                    && transform.DistanceTo(vendor) <= vendor.Radius));
        }

        /// <summary>
        /// The most recently added thruster or coil replaces the current reference.
        /// </summary>
        private void OnComponentAdded(object ignored, EquipmentGridComponent component) {
            if (component is WarpcoilComponent) warpcoilComponent = (WarpcoilComponent) component;
            if (component is ThrusterComponent) thrusterComponent = (ThrusterComponent) component;
        }

        /// <summary>
        /// Rescans after any removal, so a removed thruster or coil becomes null, or falls back to
        /// another one still fitted.
        /// </summary>
        private void OnComponentRemoved(object ignored, object alsoIgnored) {
            GetComponentsFromEquipmentGrid();
        }

        private void GetComponentsFromEquipmentGrid() {
            if (GetComponent<EquipmentGrids>() == null) return;
            thrusterComponent = (ThrusterComponent) GetComponent<EquipmentGrids>().Components.FirstOrDefault(
                c => c is ThrusterComponent
            );
            warpcoilComponent = (WarpcoilComponent) GetComponent<EquipmentGrids>().Components.FirstOrDefault(
                c => c is WarpcoilComponent
            );
        }

        /// <summary>
        /// Calculates practically achievable warp speed for a given power system, rounded up
        /// </summary>
        public static int CalculatePracticalMaxWarpSpeed(WarpcoilComponent coil, float reactorOutput) {
            // Uses the speed reachable at 80% of the reactor output as the practical maximum.
            return Mathf.CeilToInt((coil?.speedAtGivenPower(reactorOutput * 0.8f)) ?? 0);
        }

        /// <summary>
        /// When not warping, power stockpiling starts before the checks. If any check fails, the
        /// player's dialog is shown and the request stops there. When already warping, the request
        /// goes straight to the current state.
        /// </summary>
        public void RequestTacticalWarp() {
            if (!IsWarpCapable) return;

            if (!isWarping) {
                powerSystem.BeginStockpilingForWarp();
                if (!IsPowerSystemReadyForWarp() || !IsEnoughSpeedForWarp() || !IsCourseCorrectForTacticalWarp()) {
                    if (isSteeredByPlayer)
                    {
                        TacticalWarpStatusDialog.Instance.Show();
                    }
                    return;
                }
            }

            warpState.RequestTacticalWarp();
        }

        public bool IsCourseCorrectForTacticalWarp() {
            // Checks for a clear path to a point twice the coil's acceleration distance ahead;
            // this needs a warp coil.
            return IsPathClearForWarp(transform.position +
                                      2 * warpcoilComponent.warpAccelerationDistance() * transform.forward);
        }

        public bool IsEnoughSpeedForWarp() {
            // Requires at least 95% of thruster max speed.
            return getVelocityRelativeToVelocityLimit() >= 0.95f;
        }

        public bool IsPowerSystemReadyForWarp() {
            return powerSystem.IsReadyForWarp();
        }

        /// <summary>
        /// Stops stockpiling, then cancels in the state. The dialog is hidden only for the player's
        /// ship and only if one exists.
        /// </summary>
        public void CancelTacticalWarp() {
            powerSystem.EndStockpilingForWarp();
            warpState.CancelTacticalWarp();
            if (isSteeredByPlayer && TacticalWarpStatusDialog.Instance != null) {
                TacticalWarpStatusDialog.Instance.Hide();
            }
        }

        public Vector3 CalculateWarpLandingPoint(RadarTarget target) {
            // First throws when the sensor has no known object for this target.
            return CalculateWarpLandingPoint(GetComponent<Sensor>().KnownObjects.First(ko => ko.RadarTarget == target));
        }

        /// <summary>
        /// Uses the first case that applies. A preferred landing distance wins, then a sphere
        /// collider's surface plus a 1000 margin (with a gravity adjustment), then 90% of the
        /// sphere of influence's radius, and otherwise 1000 short of the target.
        /// </summary>
        public Vector3 CalculateWarpLandingPoint(KnownObject target) {
            var direction = transform.Towards(target.EffectivePosition);
            var targetedSoi = target.RadarTarget.GetComponent<SphereOfInfluence>();
            var currentDistance = Vector3.Distance(transform.position, target.EffectivePosition);
            if (targetedSoi != null && targetedSoi.preferredWarpLandingDistance.isNotNearZero()) {
                return transform.position + direction * (currentDistance - targetedSoi.preferredWarpLandingDistance);
            }

            var targetSphereCollider = target.RadarTarget.GetComponent<SphereCollider>();
            if (targetSphereCollider != null) {
                // The surface radius uses only the z scale. For example, radius 100 with scale 10
                // gives 1000, so a target 50000 away gives a destination 48000 along the way.
                var surfaceDistance = targetSphereCollider.radius *
                                      targetSphereCollider.transform.localScale.z;
                var baseDestination =
                    transform.position +
                    direction * (currentDistance - surfaceDistance - 1000);

                var targetedGravitySource = target.RadarTarget.GetComponent<GravitySource>();
                if (targetedGravitySource != null) {
                    return AdjustDestinationForGravity(targetedGravitySource, currentDistance,
                        surfaceDistance + 1000);
                }

                return baseDestination;
            }

            if (targetedSoi != null) {
                return transform.position + direction * (currentDistance - targetedSoi.radius * 0.9f);
            }

            return transform.position + direction * (currentDistance - 1000);
        }

        /// <summary>
        /// Starts at surfaceDistance from the source's centre and backs off 1000 per recursive call
        /// until the g-force there is at most 0.2. For example, 2000 at 0.5 g moves on to 3000. The
        /// step direction is toward the gravity source, not toward the original target.
        /// </summary>
        private Vector3 AdjustDestinationForGravity(
            GravitySource gravitySource, float distanceToCenter, float surfaceDistance
        ) {
            var baseDestination =
                transform.position
                + transform.Towards(gravitySource) * (distanceToCenter - surfaceDistance);
            if (gForce(gravitySource, baseDestination) <= 0.2f) return baseDestination;
            return AdjustDestinationForGravity(gravitySource, distanceToCenter, surfaceDistance + 1000);
        }

        /// <summary>
        /// Keeps only guns whose nearest Steering ancestor is this one, which excludes guns of
        /// nested ships. SingleOrDefault throws if more than one matches.
        /// </summary>
        private Guns FindMyGuns() {
            return GetComponentsInChildren<Guns>().SingleOrDefault(
                g => g.transform.GetYoungestComponentInParents<Steering>() == this);
        }

        public void ResetDecoysMessageDebounceTime()
        {
            CurrentSystemMessageDebounceTime = 0;
        }
        
        /// <summary>
        /// Checks run in order: count, launcher, cooldown. Each failure posts a message without the
        /// true flag and launches nothing.
        /// </summary>
        public void LaunchDecoyIfPossible() {
            if (decoysLeft <= 0) {
                ((SystemMessageWithDebouncePoster) this).PostSystemMessage("No decoys left", false);
                return;
            }

            if (decoyEmitter == null) {
                ((SystemMessageWithDebouncePoster) this).PostSystemMessage("No decoy launcher", false);
                return;
            }

            if (nextDecoyLaunchTime > Time.time) {
                ((SystemMessageWithDebouncePoster) this).PostSystemMessage("Decoys not ready", false);
                return;
            }
            
            ((SystemMessageWithDebouncePoster) this).PostSystemMessage("Launching decoys", true);
            var decoyEmitterMain = decoyEmitter.main;
            // Decoy particles simulate in the reference body's space when there is one, so they
            // travel with that body; otherwise they use world space.
            if (referenceBody == null) {
                decoyEmitterMain.simulationSpace = ParticleSystemSimulationSpace.World;
                decoyEmitterMain.customSimulationSpace = null;
            } else {
                decoyEmitterMain.simulationSpace = ParticleSystemSimulationSpace.Custom;
                decoyEmitterMain.customSimulationSpace = referenceBody == null ? null : referenceBody.transform;
            }

            decoyEmitter.Play();
            decoyEmitter.FindComponent<AudioSource>().IfPresent(a => a.Play());
            decoysLeft--;
            nextDecoyLaunchTime = Time.time + decoyCooldown;
            // Announces the launch to every subscriber of DecoyLaunchSubject.
            EntityManagers.Instance.DecoyLaunchSubject.OnNext(this);
            RaiseDecoyCountChanged?.Invoke(this, decoysLeft);

            // The last decoy triggers an extra out-of-decoys message.
            if (decoysLeft == 0)
            {
                ((SystemMessageWithDebouncePoster) this).PostSystemMessage("Out of decoys", true);
            }
        }

        public void RefillDecoys() {
            decoysLeft = initialDecoyCount;
            RaiseDecoyCountChanged?.Invoke(this, decoysLeft);
        }

        public SphereOfInfluence getReferenceBody() {
            return referenceBody;
        }

        /// <summary>
        /// With enough fuel, it burns and returns the requested amount. Otherwise it empties the
        /// tank and returns the shortfall; for example, 3 left and 5 requested leaves 0 and returns
        /// 2.
        /// </summary>
        public float BurnFuel(float amount)
        {
            if (fuelLeft >= amount)
            {
                fuelLeft -= amount;
                return amount;
            }

            var remainder = amount - fuelLeft;
            fuelLeft = 0;
            return remainder;
        }

        public void Refuel() {
            fuelLeft = fuelCapacity;
            fuelLowMessageShown = false;
        }

        /// <summary>
        /// Zero without a course. Otherwise it is the length of the sideways parts of the course
        /// direction: 0 when aligned and 1 when the course is 90 degrees off. With a separate pitch
        /// element, yaw error comes from the ship and pitch error from the element.
        /// </summary>
        float GetAutopilotHeadingError() {
            if (!autopilotCourse.HasValue) return 0;

            var relativeCourse = transform.InverseTransformDirection(autopilotCourse.Value);
            if (pitchElement == transform) {
                return relativeCourse.WithoutZ().magnitude;
            }

            var pitchCourse = pitchElement.InverseTransformDirection(autopilotCourse.Value);
            return new Vector2(relativeCourse.x, pitchCourse.y).magnitude;
        }

        #endregion
    }
}
