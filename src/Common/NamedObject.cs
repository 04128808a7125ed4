/*
 * Component carrying a display name string for its game object.
 */
using UnityEngine;

namespace LORVEVEX.Common {
    public class NamedObject : MonoBehaviour {
        public string displayName;
    }
}
