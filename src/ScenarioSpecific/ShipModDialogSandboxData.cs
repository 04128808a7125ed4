/*
 * Gives scenario logic read-only access to the title text and fleet tab button that sit on the
 * ship-modification dialog.
 */
using LORVEVEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ScenarioSpecific
{
    public class ShipModDialogSandboxData : MonoBehaviour
    {
        [SerializeField] Text scenarioTitleText;
        [SerializeField] RadioButton fleetTabRadioButton;

        public Text ScenarioTitleText { get => scenarioTitleText;}
        public RadioButton FleetTabRadioButton { get => fleetTabRadioButton; }
    }
}
