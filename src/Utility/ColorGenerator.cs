/*
 * Returns colorCount colors with evenly spaced hues, starting from a random hue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public static class ColorGenerator
    {
        public static List<Color> GetColors(int colorCount, float saturation = 1f, float value = 1f)
        {
            // Example: 4 colors starting at hue 0.9 step by 0.25 and wrap to 0.9, 0.15, 0.4, 0.65.
            // A count of 0 returns an empty list.
            var step = 1f / colorCount;

            var hue = Random.Range(0f, 1f);

            var result = new List<Color>(colorCount);
            while (colorCount > 0)
            {
                result.Add(Color.HSVToRGB(hue, saturation, value));
                hue += step;
                if (hue > 1)
                {
                    hue -= 1;
                }

                colorCount--;
            }

            return result;
        }
    }
}
