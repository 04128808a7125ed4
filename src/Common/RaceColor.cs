/*
 * Picks display colors for races and for map and radar entries. ForRace maps celestial bodies to
 * grey, the player race to light blue, pirates to red and anything else to magenta. The other two
 * methods return the shared green player-owned color for qualifying player-race entries and
 * otherwise fall back to ForRace.
 */
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.Common {
    public static class RaceColor {
        
        public static readonly Color PlayerOwnedColor = Color.green;
        private static readonly Color LightBlueColor = new Color(77/255f, 160/255f, 1f);

        public static Color ForRace(Race race) {
            switch(race) {
                case Race.CELESTIAL_BODY:
                    return Color.grey;
                case Race.PLAYER:
                    return LightBlueColor;
                case Race.PIRATES:
                    return Color.red;
                default:
                    return Color.magenta;
            }
        }
        
        public static Color ForKnownObject(KnownObject ko) {
            if (ko.IsOwnedByPlayer && ko.Race == Race.PLAYER) {
                return PlayerOwnedColor;
            }
            return ForRace(ko.Race);
        }
        
        public static Color ForRadarTarget(RadarTarget target) {
            // The chain gives true only for a player-race target whose ShipAI reports
            // CanTakeOrdersFromMapScreen. Otherwise OrElse(false) sends it to the race color.
            if (!InstantOptional<RadarTarget>.Of(target)
                    .Where(t => t.race == Race.PLAYER)
                    .Select(t => t.GetComponent<AI.ShipAI>())
                    .Select(ai => ai.CanTakeOrdersFromMapScreen)
                .OrElse(false)) {
                return ForRace(target.race);
            }
            return PlayerOwnedColor;
        }
    }
}
