/*
 * Each frame, turns the object to face target's position, and does nothing while target is unset
 * or destroyed.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class RotateTowardsTarget : MonoBehaviour
    {
        public Transform target;

        void Update()
        {
            if (target == null)
            {
                return;
            }

            transform.LookAt(target.position);
        }
    }
}
