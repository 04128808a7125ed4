/*
 * Holds the image, name text, description text, scan status text and scan button of one
 * star-details row, set in the inspector and filled by StarDetailsDialog for each new row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.GalaxyView {
    public class StarDetailsPlanetRow : MonoBehaviour {
        [SerializeField] private Image image;
        [SerializeField] private Text nameText;
        [SerializeField] private Text descriptionText;
        [SerializeField] private Text scanStatusText;
        [SerializeField] private Button scanButton;

        public Image Image => image;

        public Text NameText => nameText;

        public Text DescriptionText => descriptionText;

        public Text ScanStatusText => scanStatusText;

        public Button ScanButton => scanButton;
    }
}
