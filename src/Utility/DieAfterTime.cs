/*
 * Destroys its GameObject on the first frame after timeToLiveInSeconds of scaled game time have
 * passed since Start.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class DieAfterTime : MonoBehaviour
    {
        public float timeToLiveInSeconds = 1;
        private float expirationTime;

        private void Start()
        {
            expirationTime = Time.time + timeToLiveInSeconds;
        }

        private void Update()
        {
            if (Time.time > expirationTime)
            {
                Destroy(gameObject);
            }
        }
    }
}
