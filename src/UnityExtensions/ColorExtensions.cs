/*
 * Color helpers that return new values: one scales RGB down by a percentage and keeps alpha, the
 * other swaps in a new alpha.
 */
using UnityEngine;

namespace LORVEVEX.UnityExtensions {
    public static class ColorExtensions {

        public static Color DarkenPercent(this Color color, float percentage) {
            // A percentage of 25 gives a factor of 0.75, so r 0.8 becomes 0.6.
            float factor = 1 - percentage / 100;
            return new Color(factor * color.r, factor * color.g, factor * color.b, color.a);
        }
        
        public static Color WithAlpha(this Color color, float alpha) {
            return new Color(color.r, color.g, color.b, alpha);
        }
    }
}
