/*
 * Switches on the assigned component once, when this object's Start runs.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class EnableOnStart : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour componentToEnable;

        private void Start()
        {
            componentToEnable.enabled = true;
        }
    }
}
