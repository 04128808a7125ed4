using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Flashes a collection of lights once if not already in progress.
    /// </summary>
    public class WarpFlash : MonoBehaviour
    {
        #region Inspector set

        /// <summary>
        /// Collider's maximum range once fully brightened.
        /// </summary>
        public float maxRange;

        /// <summary>
        /// Time in seconds between each light update.
        /// </summary>
        public float brightenInterval;

        /// <summary>
        /// Light range change per each update.
        /// </summary>
        public float brightenDelta;

        #endregion Inspector set

        #region Functions

        /// <summary>
        /// Set up and start the flash if not already in progress.
        /// </summary>
        public void flash()
        {
            if (this.isFlashing)
            {
                return;
            }

            StartCoroutine(this.doFlash());
            // The coroutine's first step runs right away inside StartCoroutine, so lights captured
            // on an earlier flash are reset first; the new list is taken just after.
            this.lights = GetComponentsInChildren<Light>().ToList();
            this.isFlashing = true;
        }

        /// <summary>
        /// Turns on audio, and then increases light range in steps until the maximum
        /// value is reached.
        /// </summary>
        /// <returns>Coroutine enumerator.</returns>
        private IEnumerator doFlash()
        {
            if (GetComponent<AudioSource>() != null)
            {
                GetComponent<AudioSource>().Play();
            }

            // Reset range.
            this.currentRange = 0f;
            this.lights.ForEach(lamp => lamp.range = 0);

            // The range may end above maxRange by up to one delta; it is then reset to 0, making
            // each flash a single ramp-up.
            while (this.currentRange < this.maxRange)
            {
                this.currentRange += this.brightenDelta;
                this.lights.ForEach(lamp => lamp.range = this.currentRange);

                yield return new WaitForSeconds(this.brightenInterval);
            }

            this.lights.ForEach(lamp => lamp.range = 0);
            this.isFlashing = false;
        }

        #endregion Functions

        #region Fields

        /// <summary>
        /// True if the flash is in progress.
        /// </summary>
        private bool isFlashing;

        /// <summary>
        /// Lights to affect.
        /// </summary>
        private List<Light> lights = new List<Light>();

        /// <summary>
        /// Is current range at "zero" or "max"?
        /// </summary>
        private float currentRange;

        #endregion Fields
    }
}
