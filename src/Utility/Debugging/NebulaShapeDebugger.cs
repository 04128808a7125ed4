/*
 * Each frame, when a NebulaShape is assigned, draws a cyan line from this object's position to the
 * closest surface point the shape returns.
 */
using LORVEVEX.OuterSpace;
using UnityEngine;

namespace LORVEVEX.Utility.Debugging {
    public class NebulaShapeDebugger : MonoBehaviour {
        
        [SerializeField]
        private NebulaShape nebulaShape;

        void Update() {
            if (nebulaShape == null) {
                return;
            }
            Debug.DrawLine(nebulaShape.FindClosestSurfacePoint(transform.position).Point, transform.position, Color.cyan);
        }
    }
}
