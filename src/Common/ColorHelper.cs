/*
 * Maps a relative damage fraction to a color: above 0.6 green, above 0.3 yellow, exactly 0 white,
 * and anything else red, including 0.2 and negatives.
 */
using UnityEngine;

namespace LORVEVEX.Common {
    public static class ColorHelper {
        public static Color RelativeDamageToColor(float relDmg) {
            if (relDmg > 0.6f) { // green
                return new Color(0f, 1.0f, 0f);
            } else if (relDmg > 0.3f) { // yellow
                return new Color(1f, 1.0f, 0f);
            } else if (relDmg == 0f) { // white
                return new Color(1f, 1f, 1f);
            } else {
                return new Color(1f, 0f, 0f);
            }            
        }
    }
}
