/*
 * Turns the object once, at Start, to face the world origin.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class RotateTowardsOrigin : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            transform.LookAt(Vector3.zero);
        }
    }
}
