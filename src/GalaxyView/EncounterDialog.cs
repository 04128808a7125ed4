/*
 * Assigning a non-null array of ship tokens to EncounteredShips rebuilds a list from two hidden
 * template rows. Ships from every token are grouped by race. Each race gets a cloned header row
 * followed by one cloned row per ship showing its name and map icon. Clones from the previous
 * render are destroyed first. The engage button is only exposed here, for other code to hook up.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using Object = UnityEngine.Object;

namespace LORVEVEX.GalaxyView {
    public class EncounterDialog
        : MonoBehaviour {
        [SerializeField] private ShipToken[] encounteredShips;
        [SerializeField] private Transform listHeaderTemplate;
        [SerializeField] private Transform listRowTemplate;
        [SerializeField] private Button engageButton;

        public ShipToken[] EncounteredShips {
            get => encounteredShips;
            set {
                encounteredShips = value;
                // Assigning null stores null but does not re-render, so the rows of the previous
                // encounter stay on screen.
                if (value != null)
                    // Render yourself
                    Render();
            }
        }

        /// <summary>
        /// Templates are hidden so only their clones show.
        /// </summary>
        private void Start() {
            listHeaderTemplate.gameObject.SetActive(false);
            listRowTemplate.gameObject.SetActive(false);
        }

        private void Render() {
            // Clearing only searches the row template's parent, so the header template must share
            // that parent or its clones pile up across renders.
            var byRace = GroupEncounteredShipsByRace();
            // The rows of an earlier encounter go first.
            listRowTemplate.parent.Children()
                .Where(c => c != listHeaderTemplate && c != listRowTemplate)
                .ForEach(c => Destroy(c.gameObject));
            foreach (var kvp in byRace) {
                // Header row
                var header = Instantiate(listHeaderTemplate, listHeaderTemplate.transform.parent);
                // A clone copies the template's inactive state from Start, so it has to be
                // switched on explicitly.
                header.gameObject.SetActive(true);
                header.GetComponent<EncounterListRow>()
                    .DescriptionText.text = $"<b>{kvp.Key.ToString()}:</b>";
                // Rows
                foreach (var shipData in kvp.Value) {
                    var row = Instantiate(listRowTemplate, listRowTemplate.transform.parent)
                        .GetComponent<EncounterListRow>();

                    row.gameObject.SetActive(true);
                    row.DescriptionText.text = shipData.Name;
                    row.Image.sprite = shipData.MapIcon;
                }
            }
        }

        /// <summary>
        /// Ships are split by their own Race, not by token, so a token carrying two races appears
        /// under two headers. Within a race, ships keep the order of tokens and then of each
        /// token's ContainedShips.
        /// </summary>
        private Dictionary<Common.Race, List<ShipData>> GroupEncounteredShipsByRace() {
            var shipsByRace = new Dictionary<Common.Race, List<ShipData>>();
            foreach (var shipToken in encounteredShips)
            foreach (var shipData in shipToken.ContainedShips) {
                if (!shipsByRace.ContainsKey(shipData.Race))
                    shipsByRace.Add(shipData.Race, new List<ShipData>());
                shipsByRace[shipData.Race].Add(shipData);
            }

            return shipsByRace;
        }
        
        public Button EngageButton => engageButton;
    }
}
