/*
 * Draws debug shapes with Debug.DrawLine: an octagon on the XZ plane standing in for a circle, an
 * arrow with a two-line head, and a rectangle on the XY plane that stays for a given time.
 */
using UnityEngine;

namespace LORVEVEX.Utility.Debugging {
    public static class MoreDebug {
        public static void DrawCircle(Vector3 center, float radius, Color color) {
            var theta = 0.0f;
            // Starts at center plus radius along z; y is fixed at 0, so center.y is ignored.
            Vector3 x = new Vector3(center.x - Mathf.Sin(theta) * radius, 0f, center.z + Mathf.Cos(theta) * radius);
            while (theta < 2 * Mathf.PI) {
                // Steps are 45 degrees, so the outline is an octagon rather than a smooth circle.
                theta += 2f * Mathf.PI * 0.125f;
                Vector3 y = new Vector3(center.x - Mathf.Sin(theta) * radius, 0f, center.z + Mathf.Cos(theta) * radius);
                Debug.DrawLine(x, y, color);
                x = y;
            }
        }

        public static void DrawArrow(Vector3 origin, Vector3 target, Color color) {
            Debug.DrawLine(origin, target, color);
            // This rotation faces back toward origin; the two head lines are that direction turned
            // 45 degrees either way about the up axis, each 5 units long.
            Quaternion targetRotation = Quaternion.LookRotation(origin - target, Vector3.up);
            Vector3 arrow1 = targetRotation * Quaternion.Euler(0, -45, 0) * (Vector3.forward * 5) + target;
            Vector3 arrow2 = targetRotation * Quaternion.Euler(0, 45, 0) * (Vector3.forward * 5) + target;
            Debug.DrawLine(target, arrow1, color);
            Debug.DrawLine(target, arrow2, color);
        }

        public static void DrawRect(Rect rect, Color color, float timeToLive) {
            Vector3 p1 = rect.min;
            Vector3 p2 = new Vector3(rect.max.x, rect.min.y);
            Vector3 p3 = rect.max;
            Vector3 p4 = new Vector3(rect.min.x, rect.max.y);
            Debug.DrawLine(p1, p2, color, timeToLive);
            Debug.DrawLine(p2, p3, color, timeToLive);
            Debug.DrawLine(p3, p4, color, timeToLive);
            Debug.DrawLine(p4, p1, color, timeToLive);
        }
    }
}
