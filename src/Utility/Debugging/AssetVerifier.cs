/*
 * Edit-mode component that holds only a serialized doVerify flag and has no logic.
 */
using UnityEngine;

namespace LORVEVEX.Utility.Debugging {
    [ExecuteInEditMode]
    public class AssetVerifier : MonoBehaviour {
        [SerializeField]
        private bool doVerify;
    }
}
