/*
 * Small helpers for Unity vectors: per-axis replace, offset, scale, clamp and absolute value, and
 * conversions between 3D positions and the horizontal XZ plane. A polar form is stored in a
 * Vector2. Every method returns a new vector and leaves the input untouched. The polar form keeps
 * the angle phi in x and the radius r in y, so the radius and angle accessors and modifiers only
 * make sense on vectors already in that layout.
 */
using UnityEngine;

namespace UnityExtensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Drops the vertical axis and packs x and z into a Vector2, so (1, 2, 3) becomes (1, 3);
        /// ToVector3XZ reverses this.
        /// </summary>
        public static Vector2 WithoutY(this Vector3 me)
        {
            return new Vector2(me.x, me.z);
        }

        public static Vector3 WithoutY3(this Vector3 me)
        {
            // Unlike WithoutY, this keeps a Vector3 and zeroes y, so (1, 2, 3) becomes (1, 0, 3).
            return new Vector3(me.x, 0, me.z);
        }

        public static Vector3 OffsetY(this Vector3 me, float offsetY)
        {
            return new Vector3(me.x, me.y + offsetY, me.z);
        }
        
        public static Vector3 OffsetX(this Vector3 me, float offsetX)
        {
            return new Vector3(me.x + offsetX, me.y, me.z);
        }
        
        public static Vector3 OffsetZ(this Vector3 me, float offsetZ)
        {
            return new Vector3(me.x, me.y, me.z + offsetZ);
        }
        
        public static Vector3 ScaleX(this Vector3 me, float scaleX)
        {
            return new Vector3(me.x * scaleX, me.y, me.z);
        }

        public static Vector3 ScaleY(this Vector3 me, float scaleY)
        {
            return new Vector3(me.x, me.y * scaleY, me.z);
        }

        public static Vector3 ScaleZ(this Vector3 me, float scaleZ)
        {
            return new Vector3(me.x, me.y, me.z * scaleZ);
        }
        public static Vector2 WithoutZ(this Vector3 me)
        {
            // Keeps x and y, an XY projection distinct from the XZ one that WithoutY returns.
            return new Vector2(me.x, me.y);
        }

        public static Vector3 WithY(this Vector3 me, float yValue)
        {
            return new Vector3(me.x, yValue, me.z);
        }

        public static Vector3 Abs(this Vector3 me)
        {
            return new Vector3(Mathf.Abs(me.x), Mathf.Abs(me.y), Mathf.Abs(me.z));
        }
        
        public static Vector2 Abs(this Vector2 me)
        {
            return new Vector2(Mathf.Abs(me.x), Mathf.Abs(me.y));
        }

        public static bool IsNormalized(this Vector2 me)
        {
            // Checks each component against [-1, 1], not the length: (1, 1) passes even though its
            // magnitude is about 1.414.
            return me.x <= 1 && me.x >= -1 && me.y <= 1 && me.y >= -1;
        }

        public static Vector2 ToPolarWithCenterAt(this Vector2 me, Vector2 cartesianCenter)
        {
            // The radius is the distance to the center, and the angle comes from Atan2 in radians
            // within [-pi, pi]; the result packs the angle in x and the radius in y.
            var r = Vector2.Distance(me, cartesianCenter);
            var direction = cartesianCenter - me;
            var phi = Mathf.Atan2(direction.y, direction.x);
            return new Vector2(phi, r);
        }

        public static Vector2 ToCartesian(this Vector2 me)
        {
            // Converts about the origin, not about any center used in ToPolarWithCenterAt: (phi 0,
            // r 2) gives (2, 0), and (phi pi/2, r 2) gives about (0, 2).
            return new Vector2(me.R()*Mathf.Cos(me.Phi()), me.R()*Mathf.Sin(me.Phi()));
        }

        public static float R(this Vector2 me)
        {
            // The radius lives in y, and Phi reads the angle from x.
            return me.y;
        }

        public static float Phi(this Vector2 me)
        {
            return me.x;
        }

        public static Vector2 WithR(this Vector2 me, float value)
        {
            return new Vector2(me.Phi(), value);
        }

        public static Vector2 OffsetR(this Vector2 me, float value)
        {
            return new Vector2(me.Phi(), me.R() + value);
        }

        public static Vector2 ScaleR(this Vector2 me, float factor)
        {
            return new Vector2(me.Phi(), me.R() * factor);
        }

        public static Vector2 WithPhi(this Vector2 me, float value)
        {
            return new Vector2(value, me.R());
        }

        public static Vector3 ToVector3XZ(this Vector2 me, float yValue = 0)
        {
            // The Vector2 y goes to z and yValue fills the vertical axis, so (1, 3) with the
            // default gives (1, 0, 3).
            return new Vector3(me.x,yValue,me.y);
        }

        public static Vector3 ClampX(this Vector3 me, float min, float max)
        {
            // Mathf.Clamp on x alone: below min returns min, above max returns max, and y and z
            // pass through.
            return new Vector3(Mathf.Clamp(me.x, min, max), me.y, me.z);
        }

        public static Vector3 ClampY(this Vector3 me, float min, float max)
        {
            return new Vector3(me.x, Mathf.Clamp(me.y, min, max), me.z);
        }

        public static Vector3 ClampZ(this Vector3 me, float min, float max)
        {
            return new Vector3(me.x, me.y, Mathf.Clamp(me.z, min, max));
        }

        public static Vector2 WithX(this Vector2 me, float x)
        {
            return new Vector2(x, me.y);
        }
        
        public static Vector2 WithY(this Vector2 me, float y)
        {
            return new Vector2(me.x, y);
        }

        public static Vector2 OffsetBy(this Vector2 me, float offsetX, float offsetY)
        {
            return new Vector2(me.x + offsetX, me.y + offsetY);
        }
    }
}
