/*
 * Keeps a list of the colliders currently inside this object's trigger, each listed once: enter
 * and stay add missing ones, and exit removes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class ColliderCollector : MonoBehaviour
    {
        private readonly List<Collider> colliders = new List<Collider>();
        /// <summary>
        /// Returns the internal list itself, so callers see later trigger updates.
        /// </summary>
        public List<Collider> Colliders {
            get {
                // remove null colliders
                colliders.RemoveAll(c => c == null);
                return colliders;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!colliders.Contains(other))
            {
                colliders.Add(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            colliders.Remove(other);
        }
        
        /// <summary>
        /// Stay also adds colliders that are inside without a recorded enter, keeping the list
        /// complete.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (!colliders.Contains(other))
            {
                colliders.Add(other);
            }
        }
    }
}
