/*
 * Per-vehicle Inspector data for a damage overlay: the vehicle picture, the number of shield bars
 * (4 by default) and their spacing (4 by default), exposed as read-only properties.
 */
using UnityEngine;

namespace LORVEVEX.ShipHUD
{
    public class DamageOverlayData : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.Sprite vehicleImageSprite;

        [SerializeField]
        private int numShieldBars = 4;

        [SerializeField]
        private float shieldBarSpacing = 4;

        public Sprite VehicleImageSprite => vehicleImageSprite;

        public int NumShieldBars => numShieldBars;

        public float ShieldBarSpacing => shieldBarSpacing;
    }
}
