/*
 * Converts the mouse position into a per-axis input. Each axis is zero when the cursor is outside
 * the safe area or inside a dead zone around the center. Otherwise it is a signed fraction of the
 * distance past the dead zone's edge.
 */
using UnityExtensions;
using UnityEngine;

namespace LORVEVEX.LORVEVEXInputSystem {
	public static class MouseLook {
		public static Vector2 ScreenCenter => Screen.safeArea.center;
		
        public static Vector2 GetDelta(float deadZoneSize = 0f, Vector2? centerOverride = null) {
            Vector2 mousePosition = Input.mousePosition.WithoutZ();

			var rect = Screen.safeArea;
			
			bool outsideOfScreen = !rect.Contains(mousePosition);
			if (outsideOfScreen) {
				return Vector2.zero;
			}

			var center = centerOverride ?? ScreenCenter;
			
			var deadZone = rect
				.ScaleAroundCenter(deadZoneSize, deadZoneSize)
				.WithCenterAt(center);

			var mouseProjected = new Vector2( 
				mousePosition.x < center.x ? rect.xMin : rect.xMax, 
				mousePosition.y < center.y ? rect.yMin : rect.yMax);
			var epicenter = new Vector2( 
				mousePosition.x < center.x ? deadZone.xMin : deadZone.xMax,
				mousePosition.y < center.y ? deadZone.yMin : deadZone.yMax);

        	// Each axis divides the offset past the dead-zone edge by that edge's distance to the
        	// screen edge on the same side, so it reaches ±1 at the border.
        	var delta = (mousePosition - epicenter)/(mouseProjected - epicenter).Abs();
			return new Vector2(
				mousePosition.x <= deadZone.xMax && mousePosition.x >= deadZone.xMin ? 0f : delta.x,
				mousePosition.y <= deadZone.yMax && mousePosition.y >= deadZone.yMin ? 0f : delta.y);
        }
    }
}
