/*
 * On Awake, tells the required Steering component to go forward with a value of 1.
 */
using LORVEVEX.ShipSystems;
using UnityEngine;

namespace LORVEVEX.AI {
    [RequireComponent(typeof(Steering))]
    public class AIGoForward : MonoBehaviour {
        private void Awake() {
            GetComponent<Steering>().goForward(1.0F);
        }
    }
}
