/*
 * Shows GalaxyLogic's current date, time and time scale every frame. It also ties four radio
 * buttons to the scales 1, 1000, 10000 and 100000. A bidirectional map links buttons and scales
 * both ways. A click writes its scale to GalaxyLogic, and the time-scale-changed event maps the
 * new scale back to its button so the selection follows changes made elsewhere.
 */
using LORVEVEX.UI.Components;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class GalaxyCalendar
        : MonoBehaviour {
        [SerializeField] private GalaxyLogic galaxyLogic;
        [SerializeField] private Text dateText;
        [SerializeField] private Text timeText;
        [SerializeField] private Text timeScaleText;
        [SerializeField] private RadioButton normalTimeButton;
        [SerializeField] private RadioButton fastTimeButton;
        [SerializeField] private RadioButton fasterTimeButton;
        [SerializeField] private RadioButton fastestTimeButton;

        private BiDirectionalMap<RadioButton, int> timeScales;

        private void Start() {
            // Setup time scales
            timeScales = new BiDirectionalMap<RadioButton, int>(
                normalTimeButton, 1,
                fastTimeButton, 1000,
                fasterTimeButton, 10000,
                fastestTimeButton, 100000
            );
            // Each listener captures its own scale, so the fast button always sets 1000.
            timeScales.ForEach((button, scale) =>
                button.onClick.AddListener(() => galaxyLogic.TimeScale = scale)
            );
            // Subscribe to update button selected state when time scale is changed programmatically (HelmControl)
            galaxyLogic.RaiseTimeScaleChangedEvent += (sender, newTimeScale) => {
                // A scale with no button, such as 500, gives no button; the code then deselects
                // every button instead of leaving a stale one selected.
                var button = timeScales.Reverse(newTimeScale);
                if (button != null)
                    button.Select();
                else timeScales.Keys.ForEach(b => b.Deselect());
            };
        }

        private void Update() {
            var dateTime = galaxyLogic.Now.ToDateTime;
            
            // Formats as two-digit day, abbreviated month name and four-digit year; "T" is the
            // culture's long time pattern.
            dateText.text = dateTime.ToString("dd MMM yyyy");
            timeText.text = dateTime.ToString("T");
            // A scale of 1000 shows as "x1000".
            timeScaleText.text = $"x{galaxyLogic.TimeScale}";
        }
    }
}
