/*
 * Wires a waypoint marker's delete and warp buttons to the galaxy logic, passing this marker's
 * transform. Both buttons are shown only while the time scale is 1. A click near the handle makes
 * this marker the active waypoint.
 */
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class WaypointMarker : MonoBehaviour {
        [SerializeField] private GalaxyLogic galaxyLogic;
        [SerializeField] private GalaxyViewButton deleteButton;
        [SerializeField] private GalaxyViewButton warpButton;
        [SerializeField] private Transform handle;

        void Start() {
            deleteButton.RaiseClickEvent += (sender, args) => galaxyLogic.DeleteWaypoint(transform);
            warpButton.RaiseClickEvent += (sender, args) => galaxyLogic.WarpToWaypoint(transform);
            galaxyLogic.RaiseTimeScaleChangedEvent += OnTimeScaleChanged;
        }

        /// <summary>
        /// Unsubscribing stops the galaxy logic from calling into a destroyed marker. Unity's null
        /// check also skips a galaxy logic that has already been destroyed.
        /// </summary>
        void OnDestroy() {
            if (galaxyLogic != null) {
                galaxyLogic.RaiseTimeScaleChangedEvent -= OnTimeScaleChanged;
            }
        }

        /// <summary>
        /// Any other time scale, such as 0 or 5, hides both buttons. Their visibility only changes
        /// when this event arrives.
        /// </summary>
        private void OnTimeScaleChanged(object sender, int newTimeScale) {
            var active = newTimeScale == 1;
            deleteButton.gameObject.SetActive(active);
            warpButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// Height is ignored: a handle at (0,5,0) and a click at (6,0,8) are exactly 10 apart in
        /// XZ, so the click still counts.
        /// </summary>
        public bool HandleClickEvent(Vector3 mousePosition)
        {
            if (Vector2.Distance(handle.position.WithoutY(), mousePosition.WithoutY()) > 10f) {
                return false;
            }
            
            galaxyLogic.SetActiveWaypoint(transform);
            return true;
        }
    }
}
