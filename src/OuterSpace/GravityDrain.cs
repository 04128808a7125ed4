/*
 * Marks a rigidbody as one that gravity sources pull on. It joins the EntityManagers gravityDrains
 * registry once that singleton exists and leaves it on destruction, so sources stop applying
 * forces to it.
 */
using System.Collections;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.OuterSpace
{
    /// <summary>
    /// A gravity drain is subject to gravity.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class GravityDrain : MonoBehaviour
    {
        [SerializeField] private Rigidbody myRigidbody;
        public Rigidbody Rigidbody => myRigidbody;

        private void Awake()
        {
            myRigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Start may run before EntityManagers is created, so it checks again at each frame end and
        /// registers on the first frame the singleton exists.
        /// </summary>
        private IEnumerator Start()
        {
            while (EntityManagers.Instance == null)
            {
                yield return new WaitForEndOfFrame();
            }

            EntityManagers.Instance.gravityDrains.Register(this);
        }

        private void OnDestroy()
        {
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.gravityDrains.Unregister(this);
            }
        }
    }
}
