/*
 * Helpers for UnityEngine.Rect that return a new Rect with changed position, size or size sign;
 * the input is a struct passed by value, so it is never modified.
 */
using UnityEngine;

namespace UnityExtensions
{
    public static class RectExtensions
    {
        public static Rect Normalized(this Rect input)
        {
            var newSize = input.size;
            var newPosition = input.position;
            
            // A negative width means the rect extends left of x; shifting x by the width and
            // flipping the sign covers the same area: x=10, width=-4 becomes x=6, width=4.
            if (input.width < 0)
            {
                newPosition.x += input.width;
                newSize.x *= -1;
            }

            if (input.height < 0)
            {
                newPosition.y += input.height;
                newSize.y *= -1;
            }

            return new Rect(newPosition, newSize);
        }

        public static float Area(this Rect input)
        {
            // The absolute value makes an unnormalized rect with a negative width or height still
            // give a positive area.
            return Mathf.Abs(input.width * input.height);
        }

        public static Rect ReducedBy(this Rect input, float offsetX, float offsetY)
        {
            return new Rect(input.x + offsetX/2, input.y + offsetY/2, input.width - offsetX/2, input.height - offsetY/2);
        }

        public static Rect WithHeight(this Rect input, float height)
        {
            return new Rect(input.x, input.y, input.width, height);
        }

        public static Rect OffsetBy(this Rect input, float offsetX, float offsetY)
        {
            return new Rect(input.x + offsetX, input.y + offsetY, input.width, input.height);
        }

        public static Rect OffsetBy(this Rect input, Vector2 offset)
        {
            return new Rect(input.x + offset.x, input.y + offset.y, input.width, input.height);
        }

        public static Rect ScaleAroundCenter(this Rect input, float scaleX, float scaleY)
        {
            var newWidth = input.width * scaleX;
            var newHeight = input.height * scaleY;
            // The size is scaled first and then placed around the unchanged center: a 10x10 rect
            // at (0,0) scaled by 2 has center (5,5) and becomes 20x20 at (-5,-5).
            return new Rect(input.center.x - newWidth*0.5f, input.center.y - newHeight*0.5f, newWidth, newHeight);
        }

        public static Rect WithCenterAt(this Rect input, Vector2 newCenter)
        {
            var newWidth = input.width;
            var newHeight = input.height;
            return new Rect(newCenter.x - newWidth*0.5f, newCenter.y - newHeight*0.5f, newWidth, newHeight);
        }
    }
}
