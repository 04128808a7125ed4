/*
 * Shows three warp-readiness checks for the player ship, for course, speed and power, as coloured
 * status words. They are refreshed every frame while the dialog is shown and a player ship exists.
 * Show fetches the player's Steering each time the dialog opens, and Start publishes the component
 * as the static Instance.
 */
using LORVEVEX.Common;
using LORVEVEX.ShipHUD.Utility;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    public class TacticalWarpStatusDialog : ShowHideable
    {
        [SerializeField] private Text courseValueText;
        [SerializeField] private Text speedValueText;
        [SerializeField] private Text powerValueText;
        private Steering steering;

        public static TacticalWarpStatusDialog Instance { get; private set; }

        private void Start()
        {
            Instance = this;
        }

        public override void Show()
        {
            steering = EntityManagers.Instance.PlayerShip.GetComponent<Steering>();
            base.Show();
        }

        private void Update()
        {
            if (!isShown || !EntityManagers.Instance.PlayerShipPresent)
            {
                return;
            }
            
            UpdateTextValue(courseValueText, steering.IsCourseCorrectForTacticalWarp(), "none", "present");
            UpdateTextValue(speedValueText, steering.IsEnoughSpeedForWarp(), "sufficient", "too slow");
            UpdateTextValue(powerValueText, steering.IsPowerSystemReadyForWarp(), "charged", "charging");
        }

        private void UpdateTextValue(Text text, bool value, string textIfYes, string textIfNo)
        {
            // A true value gets the positive colour tag and the yes text, a false value the
            // negative tag and the no text, and both are closed with a shared color end tag.
            text.text = (value ? TextFormatter.BeginPositiveColor : TextFormatter.BeginNegativeColor) +
                        (value ? textIfYes : textIfNo) + "</color>";
        }
    }
}
