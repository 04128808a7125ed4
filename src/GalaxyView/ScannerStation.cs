/*
 * Holds the radius of a scanner's range, which is set in the inspector and only read by code.
 */
using UnityEngine;

namespace LORVEVEX.GalaxyView {
    public class ScannerStation : MonoBehaviour {
        [SerializeField] private float scannerRadius;
        public float ScannerRadius => scannerRadius;
    }
}
