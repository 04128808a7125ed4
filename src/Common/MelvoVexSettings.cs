/*
 * Static settings facade over PlayerPrefs. Each getter reads its key with a default, and each
 * setter writes it back. Booleans are stored as 1 or 0 and read as true only when the value equals
 * 1. Defaults differ: joystick camera pitch inversion, contextual help and Td1SkipTutorial default
 * to true, the other flags to false, both sensitivities to 1 and difficulty to 1. Lists are stored
 * as '|'-separated strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Menu;
using UnityEngine;

namespace LORVEVEX.Common {
    public static class MelvoVexSettings {
        public static bool isInvertPitch {
            get => PlayerPrefs.GetInt("invertPitch", 0) == 1;
            set => PlayerPrefs.SetInt("invertPitch", value ? 1 : 0);
        }

        public static bool IsInvertJoystickPitch {
            get => PlayerPrefs.GetInt("invertJoystickPitch", 0) == 1;
            set => PlayerPrefs.SetInt("invertJoystickPitch", value ? 1 : 0);
        }

        public static bool IsInvertJoystickCameraPitch {
            get => PlayerPrefs.GetInt("invertJoystickCameraPitch", 1) == 1;
            set => PlayerPrefs.SetInt("invertJoystickCameraPitch", value ? 1 : 0);
        }

        public static bool IsJoystickThrottleForwardOnly {
            get => PlayerPrefs.GetInt("joystickThrottleForwardOnly", 0) == 1;
            set => PlayerPrefs.SetInt("joystickThrottleForwardOnly", value ? 1 : 0);
        }

        public static float mouseSensitivity {
            get => PlayerPrefs.GetFloat("mouseSensitivity", 1f);
            set => PlayerPrefs.SetFloat("mouseSensitivity", value);
        }
        
        public static float JoystickSensitivity {
            get => PlayerPrefs.GetFloat("joystickSensitivity", 1f);
            set => PlayerPrefs.SetFloat("joystickSensitivity", value);
        }
        
        public static bool IsContextualHelpEnabled {
            get => PlayerPrefs.GetInt("contextualHelpEnabled", 1) == 1;
            set => PlayerPrefs.SetInt("contextualHelpEnabled", value ? 1 : 0);
        }

        public static IEnumerable<int> HeardMusicTracks {
            get {
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("heardMusicTracks", ""))) {
                    return new List<int>();
                }
                // Empty segments are dropped, which absorbs the leading '|' the setter writes.
                // Parsing is lazy, so int.Parse runs, and throws on a non-numeric segment, only
                // when the result is enumerated.
                return PlayerPrefs.GetString("heardMusicTracks", "").Split('|').Where(s => !string.IsNullOrEmpty(s)).Select(int.Parse);
            }
            // Seeding Aggregate with "" prefixes every item with '|', e.g. [3, 7] is stored as
            // "|3|7" and read back as 3, 7.
            set => PlayerPrefs.SetString("heardMusicTracks", !value.Any() ? "" : value.Aggregate("", (a, b) => $"{a}|{b}"));
        }

        public static string[] SeenContextualTips {
            // Splitting an empty string yields [""], so after a reset the array holds one empty
            // entry rather than none.
            get => PlayerPrefs.GetString("seenContextualTips", "").Split('|');
            // Unseeded Aggregate throws on an empty sequence, hence the Length check; otherwise it
            // joins with no leading separator.
            private set => PlayerPrefs.SetString("seenContextualTips", value.Length == 0 ? "" : value.Aggregate((a, b) => a + "|" + b));
        }

        public static LORVEVEXDifficulty Difficulty {
            // The stored int is cast without validation, so an out-of-range value comes back as an
            // undefined enum value.
            get => (LORVEVEXDifficulty) PlayerPrefs.GetInt("difficulty", 1);
            set => PlayerPrefs.SetInt("difficulty", (int) value);
        }

        public static bool Td1SkipTutorial {
            get => PlayerPrefs.GetInt("td1SkipTutorial", 1) == 1;
            set => PlayerPrefs.SetInt("td1SkipTutorial", value ? 1 : 0);
        }

        public static void MarkContextualTipAsSeen(string tipName) {
            // No duplicate check: marking the same tip twice stores it twice.
            List<string> lst = SeenContextualTips.ToList();
            lst.Add(tipName);
            SeenContextualTips = lst.ToArray();
            
        }

        public static bool TipsHaveBeenSeen(string[] tipNames) {
            var seen = SeenContextualTips;
            // An empty tipNames array returns true.
            return tipNames.All(seen.Contains);
        }
        
        public static void ResetContextualTips() {
            SeenContextualTips = new string[0];
        }
        
    }
}
