/*
 * Once start() sets isStarted, circles the camera around its parent at radius in the parent's
 * local XZ plane, keeping its local height and facing the parent.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    [RequireComponent(typeof(Camera))]
    public class OrbitingCamera : MonoBehaviour
    {
        public float angle;
        public float radius;
        public bool isStarted;

        private void Update()
        {
            if (!isStarted)
                return;

            // At 0.02 radians per second, a full turn takes about 314 seconds.
            angle += 0.02f * Time.deltaTime;
            updatePosition();
            transform.LookAt(transform.parent);
        }

        private void updatePosition()
        {
            float x = radius * Mathf.Cos(angle);
            float z = radius * Mathf.Sin(angle);

            transform.localPosition = new Vector3(x, transform.localPosition.y, z);
        }

        public void start()
        {
            isStarted = true;
        }
    }
}
