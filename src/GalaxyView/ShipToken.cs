/*
 * Moves a ship token across the galaxy map along a queue of waypoint marker objects. Each frame it
 * first turns toward a pending rotation target. Only when there is no target does it advance
 * toward the first waypoint, at a speed scaled by the galaxy time scale and the token speed
 * modifier. Reaching a waypoint raises events, destroys the marker and aims the token at the next
 * one. Assigning an AI project clears the waypoints and joins the project's agents, and
 * SetDestroyed clears this state and disables the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ProjectAI;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class ShipToken : MonoBehaviour {
        [SerializeField]
        private Optional<Vector3> rotationTarget;

        [SerializeField]
        private List<Transform> waypoints = new List<Transform>();

        [SerializeField]
        private GalaxyLogic galaxyLogic;
        
        [SerializeField]
        private float speed;

        [SerializeField]
        private float maxSpeed;

        [SerializeField]
        private Project aiProject;

        [SerializeField] 
        private ShipData[] containedShips;

        [SerializeField] 
        private bool isDestroyed;

        public event EventHandler<Project> RaiseProjectChangeEvent;

        /// <summary>
        /// Assigning the current project does nothing. Listeners get the change event before the
        /// field changes, so AiProject still returns the old project inside their handlers.
        /// </summary>
        public Project AiProject {
            get => aiProject;
            set {
                if (value == aiProject)
                    return;
            
                Debug.Log($"Assign project {value} to ship {name}");
                RaiseProjectChangeEvent?.Invoke(this, value);
                ClearWaypoints();
                aiProject = value;
                if (aiProject != null) {
                    aiProject.Agents.Add(this);
                }
            }
        }

        public event EventHandler<Transform> RaiseWaypointReachedEvent;
        public event EventHandler RaiseAfterWaypointReachedEvent;

        public Optional<Vector3> RotationTarget {
            get => rotationTarget;
            set => rotationTarget = value;
        }

        /// <summary>
        /// Assignments are capped at maxSpeed, so set MaxSpeed before Speed. Lowering MaxSpeed
        /// later does not lower a speed already set.
        /// </summary>
        public float Speed {
            get => speed;
            set => speed = Mathf.Min(maxSpeed, value);
        }

        public float MaxSpeed {
            get => maxSpeed;
            set => maxSpeed = value;
        }

        public bool HasWaypoints => waypoints.Any();

        public List<Transform> Waypoints => waypoints;

        public ShipData[] ContainedShips => containedShips;

        public bool IsDestroyed => isDestroyed;

        /// <summary>
        /// A destroyed token neither turns nor moves. While a rotation target is present the token
        /// turns, and otherwise it advances.
        /// </summary>
        void Update() {
            if (isDestroyed)
                return;

            rotationTarget.IfPresent(RotateTowards).IfNotPresent(Advance);
        }

        /// <summary>
        /// Goes through ReachWaypoint, so both waypoint events fire and the marker is destroyed,
        /// just as on arrival.
        /// </summary>
        public void RemoveFirstWaypoint() {
            if (waypoints.Any()) {
                ReachWaypoint(waypoints[0]);
            }
        }

        /// <summary>
        /// Turns about Y only, toward the target flattened into the token's horizontal plane. While
        /// warping it snaps to the target at once. Otherwise it turns 150 degrees per second of
        /// unscaled time toward the side given by the sign of local x, where Mathf.Sign treats a
        /// target straight behind (x 0) as positive. It snaps once the remaining angle fits in this
        /// frame's step, which is 2.5 degrees at 60 fps, and clears the target so Advance runs next
        /// frame.
        /// </summary>
        private void RotateTowards(Vector3 target) {
            var deltaPosition = transform.InverseTransformPoint(target).WithY(0);
            if (galaxyLogic.IsWarping) {
                transform.LookAt(transform.TransformPoint(deltaPosition));
                rotationTarget = Optional<Vector3>.Empty;
            }
            else if (Vector3.Angle(Vector3.forward, deltaPosition) <= Time.deltaTime * 150f) {
                transform.LookAt(transform.TransformPoint(deltaPosition));
                rotationTarget = Optional<Vector3>.Empty;
            }
            else {
                transform.Rotate(0f, Time.deltaTime * 150f * Mathf.Sign(deltaPosition.x), 0f);
            }
        }

        /// <summary>
        /// The marker is a new instance of the galaxy's template, appended to the end of the queue.
        /// The method is virtual so NPCToken can also aim at the marker.
        /// </summary>
        public virtual Transform AddWaypoint(Vector3 position) {
            var newWp = Instantiate(galaxyLogic.WaypointMarkerTemplate);
            newWp.position = position;
            waypoints.Add(newWp);
            return newWp;
        }

        /// <summary>
        /// Moves only along the token's forward direction, so the token must already face the
        /// waypoint. The distance is modifier × speed × deltaTime × time scale; for example, 2 × 3
        /// × 0.02 × 5 = 0.6 units. If that would overshoot the waypoint in the XZ plane, the token
        /// lands on the waypoint with Y set to 0.
        /// </summary>
        private void Advance() {
            if (!waypoints.Any() || speed == 0)
                return;


            var timeScale = galaxyLogic.TimeScale;
            var timeDelta = Time.deltaTime * timeScale;
            var traveledDistance = galaxyLogic.TokenSpeedMod * speed * timeDelta;

            if (Vector2.Distance(transform.position.WithoutY(), waypoints[0].transform.position.WithoutY()) <
                traveledDistance) {
                transform.position = waypoints[0].transform.position.WithY(0);
            }
            else {
                transform.position += traveledDistance * transform.forward;
            }

            // Within 0.3 units the waypoint counts as reached, even without landing exactly on it.
            // The next waypoint, if there is one, becomes the rotation target, so the token turns
            // before moving on.
            if (Vector2.Distance(transform.position.WithoutY(), waypoints[0].transform.position.WithoutY()) <= .3f) {
                ReachWaypoint(waypoints[0]);

                if (waypoints.Any()) {
                    RotationTarget = Optional<Vector3>.Of(waypoints[0].position);
                }
            }
        }

        /// <summary>
        /// Handlers of the first event still see the marker in the list and alive. The second event
        /// fires after its removal. Destroy only takes effect at the end of the frame.
        /// </summary>
        private void ReachWaypoint(Transform waypoint) {
            RaiseWaypointReachedEvent?.Invoke(this, waypoint);
            waypoints.Remove(waypoint);
            Destroy(waypoint.gameObject);
            RaiseAfterWaypointReachedEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Destroys the markers without raising either waypoint event.
        /// </summary>
        public void ClearWaypoints() {
            waypoints.ForEach(wp => Destroy(wp.gameObject));
            waypoints.Clear();
        }

        /// <summary>
        /// Clearing AiProject through the property fires the project change event with null before
        /// the object is deactivated.
        /// </summary>
        public void SetDestroyed() {
            ClearWaypoints();
            AiProject = null;
            isDestroyed = true;
            gameObject.SetActive(false);
        }
    }
}
