using System.Collections;
using UnityEngine;

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Brightens or darkens the given light source's intensity.
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class StrobeLight : MonoBehaviour
    {
        #region Inspector set

        /// <summary>
        /// Minimum value.
        /// </summary>
        public float minIntensity;

        /// <summary>
        /// Maximum value of the light intensity.
        /// </summary>
        public float maxIntensity;

        /// <summary>
        /// How much to add to the light due to the direction.
        /// </summary>
        public float delta;

        /// <summary>
        /// Time in seconds between each light change.
        /// </summary>
        public float delay;
        #endregion

        #region Unity interface

        private void Start()
        {
            getLight().intensity = minIntensity;
            StartCoroutine(doFlash());
        }

        #endregion Unity interface

        #region Functions
        /// <summary>
        /// Updates the light every delay seconds.
        /// </summary>
        /// <returns>Coroutine enumerator.</returns>
        private IEnumerator doFlash()
        {
            while (true)
            {
                // Modify the light.
                getLight().intensity += delta * direction;

                // Change direction if extrema reached.
                if (direction > 0 && getLight().intensity >= maxIntensity || direction < 0 && getLight().intensity <= minIntensity) direction *= -1F;

                // A zero delay still waits one frame per step, avoiding an endless loop within a
                // single frame.
                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// Return the light component.
        /// </summary>
        /// <returns></returns>
        private Light getLight()
        {
            return GetComponent<Light>();
        }
        #endregion Functions

        #region Fields

        /// <summary>
        /// Direction of the light intensity change.
        /// </summary>
        private float direction = 1f;

        #endregion Fields
}
}
