/*
 * Holds the image and text of one encounter list row; EncounterDialog fills both header and ship
 * rows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.GalaxyView {
    public class EncounterListRow
        : MonoBehaviour {
        [SerializeField] private Image image;
        [SerializeField] private Text descriptionText;

        public Image Image => image;
        public Text DescriptionText => descriptionText;
    }
}
