/*
 * Collects transforms so their GameObjects can be destroyed in one call; the list is cleared at
 * once, while Unity carries out the destroys at the end of the frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.Utility {
    public class TemporaryObjectHolder : MonoBehaviour {
        
        [SerializeField]
        private readonly List<Transform> objectsToHold = new List<Transform>();

        public void DestroyObjectsAndClear() {
            objectsToHold.ForEach(o => Destroy(o.gameObject) );
            objectsToHold.Clear();
        }

        public void RegisterObject(Transform objectToRegister) {
            objectsToHold.Add(objectToRegister);
        }
    }
}
