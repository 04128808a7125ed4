using System;
using UnityEngine;

namespace LORVEVEX.Utility
{
    [RequireComponent(typeof(Rigidbody))]
    public class OscillatingForce : MonoBehaviour
    {
        public Vector3 direction;
        public float timeMod;
        public float force;

        /// <summary>
        /// Amount of time since start of this gameObject's life
        /// </summary>
        private float timeSinceStart;
        /// <summary>
        /// For each natural number n, if timeSinceStart \in (n, n+1), phase = n / 2
        /// </summary>
        private int phase;

        private void FixedUpdate()
        {
            // Phase counts completed sine cycles; an odd count flips the push.
            float sign = phase % 2 == 0 ? 1 : -1; // sign is determined by integer part
            float deltaV = Oscillation(timeSinceStart);
            GetComponent<Rigidbody>().AddForce(sign * deltaV * force * direction);
            // Increment ending at the same phase & magnitude it started at. Elegance.
            float newTimeSinceStart = timeSinceStart + Time.fixedDeltaTime;
            // Phase increases only when the sine crosses from negative to positive between two
            // fixed steps.
            if (Math.Sign(Oscillation(timeSinceStart)) < 0 && Math.Sign(Oscillation(newTimeSinceStart)) > 0)
            {
                phase++;
            }
            timeSinceStart = newTimeSinceStart;
        }

        private float Oscillation(float s)
        {
            // TimeMod is the angular rate; a full cycle lasts 2π/timeMod seconds.
            return (float)Math.Sin(s * timeMod);
        }
    }
}
