/*
 * Each frame, fills a serialized array with the names of the special conditions the manager
 * reports at this object's position.
 */
using System.Linq;
using UnityEngine;

namespace LORVEVEX.Utility.Debugging {
    public class SpecialConditionsSpy : MonoBehaviour {
        
        [SerializeField]
        private string[] scs;

        private void Update() {
            scs = EntityManagers.Instance.SpecialConditions.SpecialConditionsForPoint(transform.position)
                .Select(sc => sc.name).ToArray();
        }
    }
}
