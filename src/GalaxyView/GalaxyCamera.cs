/*
 * Moves the galaxy camera in LateUpdate. The input axes pan it over X and Z, and holding the right
 * mouse button drags it relative to where the button was pressed. The scroll wheel zooms by moving
 * along Y within two clamped heights. MousePositionInWorld turns the cursor into a world point
 * flattened to Y = 0.
 */
using LORVEVEX.LORVEVEXInputSystem;
using LORVEVEX.Common;
using Rewired;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class GalaxyCamera
        : MonoBehaviour {
        /// <summary>
        /// The "max zoom" is the lowest height, 40, and the "min zoom" is the highest, 8650; ClampY
        /// receives them in that low-then-high order.
        /// </summary>
        [SerializeField] private float maxZoomPositionY = 40;
        [SerializeField] private float minZoomPositionY = 8650;
        private new Camera  camera;
        private Player      player;
        private Vector2     mouseLookCenter;
        private float       scrollDelta;

        /// <summary>
        /// The camera's height is added to the mouse position's Z and used as the depth for
        /// ScreenToWorldPoint.
        /// </summary>
        public Vector3 MousePositionInWorld =>
            camera.ScreenToWorldPoint(RootLogic.MousePosition.OffsetZ(transform.position.y)).WithY(0);

        private void Awake() {
            camera = GetComponent<Camera>();
        }

        private void Start() {
            player          = RootLogic.Player;
            mouseLookCenter = MouseLook.ScreenCenter;
        }

        private void LateUpdate() {
            // Scrolling up subtracts from Y, moving the camera down toward 40. The accumulated
            // value is then cut to 95% each frame, so a zoom keeps easing out after the wheel
            // stops.
            scrollDelta -= Input.mouseScrollDelta.y * Time.deltaTime * 1000f;
            scrollDelta *= 0.950f;

            // The press point becomes MouseLook's centre, so dragging measures the offset from
            // where the right button went down.
            if (Input.GetMouseButtonDown(1))
                mouseLookCenter = RootLogic.MousePosition.WithoutZ();

            // Axis input is negated and scaled to 100 units per second before being applied to X
            // and Z.
            var moveVector = -100f * Time.deltaTime * new Vector2(player.GetAxis(ATWI.Action.Horizontal), player.GetAxis(ATWI.Action.Vertical));
            var mouseLook = Input.GetMouseButton(1)
                ? MouseLook.GetDelta(centerOverride: mouseLookCenter) * (Time.deltaTime * 512)
                : Vector2.zero;

            transform.localPosition = transform.localPosition
                    .OffsetX(moveVector.x - mouseLook.x)
                    .OffsetY(scrollDelta)
                    .ClampY(maxZoomPositionY, minZoomPositionY)
                    .OffsetZ(moveVector.y - mouseLook.y);
        }
    }
}
