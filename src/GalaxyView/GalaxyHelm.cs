/*
 * Couples the helm's speed slider to the player's warp coil through GalaxyLogic. Start first waits
 * until the player ship exists. It then seeds PlayerMaxSpeed and PlayerSpeed from the coil's max
 * and cruise speeds, places the slider at their 0–1 ratio, and draws the fuel-use curve. After
 * that, each slider move converts the ratio into a speed, updates the speed and fuel texts, and
 * writes both speeds back.
 */
using System.Collections;
using LORVEVEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class GalaxyHelm
        : MonoBehaviour {
        [SerializeField] private GalaxyLogic galaxyLogic;
        [SerializeField] private LorvevexTextWhoseInitialValueIsLabel speedText;
        [SerializeField] private LorvevexTextWhoseInitialValueIsLabel fuelUseText;
        [SerializeField] private LorvevexTextWhoseInitialValueIsLabel noiseText;
        [SerializeField] private LorvevexTextWhoseInitialValueIsLabel rangeText;
        [SerializeField] private LorvevexTextWhoseInitialValueIsLabel fuelLeftText;
        [SerializeField] private Slider speedSlider;
        [SerializeField] private ChartAndGraph.GraphChart speedChart;
        [SerializeField] private string fuelUseCategoryName = "Fuel use";

        // Start is called before the first frame update
        private IEnumerator Start() {
            // Waits one frame so other objects' deferred Start methods have set up the warp coil
            // first, then until GalaxyLogic has read the player's ship from the encounter scene it loads.
            yield return new WaitForEndOfFrame(); //SpaceStation and others' Start methods are deferred in 1 frame
            while (galaxyLogic.PlayerShip == null) yield return null;

            galaxyLogic.PlayerMaxSpeed = galaxyLogic.PlayerShipWarpCoil.galaxyMaxSpeed();
            galaxyLogic.PlayerSpeed    = galaxyLogic.PlayerShipWarpCoil.galaxyCruiseSpeed();
            // A cruise speed of 3 with a max of 10 puts the slider at 0.3.
            speedSlider.value          = galaxyLogic.PlayerSpeed / galaxyLogic.PlayerMaxSpeed;

            // Setup the slider and graph chart
            SetupSpeedChart();
            // The listener is added after the slider is positioned, so the initial value does not
            // run the handler and the texts stay unchanged until the first move.
            speedSlider.onValueChanged.AddListener(OnSpeedSliderValueChange);
        }

        private void OnSpeedSliderValueChange(float value01) {
            var warpCoil = galaxyLogic.PlayerShipWarpCoil;
            // A slider value of 0.5 with a max of 10 gives speed 5.0, shown as "5.0".
            var speed = value01 * warpCoil.galaxyMaxSpeed();
            
            speedText.Text = $"{speed:F1}";
            // The fuel curve is sampled at the 0–1 slider value, not at the speed itself, so its
            // horizontal axis is normalized speed.
            fuelUseText.Text = $"{warpCoil.powerDrainAtSpeedMod().Evaluate(value01):F1}";
            // Max speed is re-read from the coil on every change rather than cached.
            galaxyLogic.PlayerMaxSpeed = warpCoil.galaxyMaxSpeed();
            galaxyLogic.PlayerSpeed    = speed;
        }

        private void SetupSpeedChart() {
            var coil = galaxyLogic.PlayerShipWarpCoil;
            // Without a coil, the chart keeps whatever it showed before.
            if (coil == null)
                return;
            var powerCurve = coil.powerDrainAtSpeedMod();
            var maxSpeed   = coil.galaxyMaxSpeed();
            // The vertical view tops out at the highest key value of the curve.
            var maxFuel   = powerCurve.keys.MaxOrZero(k => k.value);
            speedChart.DataSource.StartBatch();
            speedChart.DataSource.ClearCategory(fuelUseCategoryName);
            // Samples every 0.2 speed units from 0 to the max speed, plotting speed on X against
            // the curve at speed/max. With a max of 1, that is X = 0, 0.2, 0.4 and so on.
            for (var f = 0f; f <= maxSpeed; f += 0.2f)
                speedChart.DataSource.AddPointToCategory(fuelUseCategoryName, f, powerCurve.Evaluate(f / maxSpeed));
            speedChart.DataSource.VerticalViewSize   = maxFuel;
            speedChart.DataSource.HorizontalViewSize = maxSpeed;
            speedChart.DataSource.EndBatch();
        }
    }
}
