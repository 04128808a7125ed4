/*
 * Drives one situation-monitor icon for a radar target. Initialize stores the target, its Damage
 * component, its map icon sprite and its race. Every frame, Update recolours the icon from the
 * hull and shield state and shows the targeted marker only while the icon is targeted and not
 * marked as destroyed. MarkAsDestroyed switches on the destroyed overlay.
 */
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    [RequireComponent(typeof(Image))]
    public class SituationMonitorImage : MonoBehaviour
    {
        [SerializeField] private Image destroyedImage;
        [SerializeField] private Image targetedImage;
        private Image image;
        private RadarTarget target;
        private Damage targetDamage;
        private bool isTargeted;
        private bool isDestroyed;
        /// <summary>
        /// Race captured at Initialize; SituationMonitor compares it with the target's current race
        /// to decide when to recreate the icon.
        /// </summary>
        private Race race;

        public bool IsTargeted
        {
            get => isTargeted;
            set => isTargeted = value;
        }

        public Race Race => race;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        private void Update()
        {
            image.color = CalculateImageColor();
            targetedImage.gameObject.SetActive(isTargeted && !isDestroyed);
        }

        public void Initialize(RadarTarget radarTarget)
        {
            target = radarTarget;
            targetDamage = radarTarget.GetComponent<Damage>();
            image.sprite = radarTarget.MapIcon;
            race = radarTarget.race;
        }

        private Color CalculateImageColor()
        {
            if (target.IsDestroyed)
            {
                return ColorHelper.RelativeDamageToColor(0);
            }

            var shieldLevel = targetDamage.SimplifiedShieldLevelWorstCase();
            float hullLevel = targetDamage.RelativeHpLeft;
            Color maxColor = ColorHelper.RelativeDamageToColor(1f);
            var hullColor = ColorHelper.RelativeDamageToColor(hullLevel);
            // At full hull, the icon is tinted from the full-health colour toward cyan by the
            // shield level; any hull damage shows the hull colour alone.
            return hullColor == maxColor ? Color.Lerp(maxColor, Color.cyan, shieldLevel) : hullColor;
        }

        public void MarkAsDestroyed()
        {
            isDestroyed = true;
            destroyedImage.gameObject.SetActive(true);
        }
    }
}
