using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Adjusts the camera effect parameters to the position of a spaceship in a warp phase.
    /// </summary>
    [RequireComponent(typeof(Bloom))]
    public class WarpCameraEffect : MonoBehaviour
    {
        #region Unity interface

        private void Start()
        {
            this.bloom = GetComponent<Bloom>();
            this.originalIntensity = bloom.bloomIntensity;
            this.originalTreshold = bloom.bloomThreshold;
        }

        private void Update()
        {
            // Adjust effect parameters gradually.
            var targetIntensity = this.intensity01.HasValue ? this.maxIntensity * (float)this.intensity01 : this.originalIntensity;
            // Moves one delta per frame only when more than one delta away, so it stops within one
            // delta of the target instead of oscillating.
            if (System.Math.Abs(this.bloom.bloomIntensity - targetIntensity) > this.deltaIntensity)
            {
                this.bloom.bloomIntensity += this.deltaIntensity * (this.bloom.bloomIntensity > targetIntensity ? -1 : 1);
            }

            var targetTreshold = this.treshold ?? this.originalTreshold;
            if (System.Math.Abs(this.bloom.bloomThreshold - targetTreshold) > this.deltaTreshold)
            {
                this.bloom.bloomThreshold += this.deltaTreshold * (this.bloom.bloomThreshold > targetTreshold ? -1 : 1);
            }
        }

        #endregion Unity interface

        #region Properties

        /// <summary>
        /// Intensity as a percentage [0,1] between min and max.
        /// </summary>
        public float? intensity01 { private get; set; }

        /// <summary>
        /// Bloom's treshold (excess intensity threshold).
        /// </summary>
        public float? treshold { private get; set; }

        #endregion Properties
        
        #region Fields

        /// <summary>
        /// Bloom component of the effect.
        /// </summary>
        private Bloom bloom;

        /// <summary>
        /// Original bloom intensity.
        /// </summary>
        private float originalIntensity;

        /// <summary>
        /// Original bloom treshold.
        /// </summary>
        private float originalTreshold;

        /// <summary>
        /// Maximum intensity.
        /// </summary>
        [SerializeField]
        private float maxIntensity;

        /// <summary>
        /// Speed of intensity change.
        /// </summary>
        [SerializeField]
        private float deltaIntensity;

        /// <summary>
        /// Speed of treshold change.
        /// </summary>
        [SerializeField]
        private float deltaTreshold;

        #endregion Fields
    }
}
