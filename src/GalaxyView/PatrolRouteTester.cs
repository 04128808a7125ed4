/*
 * Draws a patrol route as a line. After waiting for the end of the first frame, it builds a
 * PatrolRouteCreator from the serialized AntaranState. Then, once a second for the object's
 * lifetime, it asks for a route from this object's position with argument 5 and loads that route's
 * points into the line renderer.
 */
using System.Collections;
using System.Linq;
using LORVEVEX.ProjectAI;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class PatrolRouteTester : MonoBehaviour {
        [SerializeField] private AntaranState antaranCommand;
        [SerializeField] private LineRenderer lineRenderer;

        void Awake() {
            // A renderer set in the inspector is kept, and only an empty slot falls back to the
            // one on this object.
            if (lineRenderer == null) {
                lineRenderer = GetComponent<LineRenderer>();
            }
        }

        IEnumerator Start() {
            yield return new WaitForEndOfFrame();
            var creator = new PatrolRouteCreator(antaranCommand);

            while (true) {
                var path = creator.CreatePatrol(transform.position, 5).ToArray();
                // The position count is set first, so the line shows exactly path.Length points.
                lineRenderer.positionCount = path.Length;
                lineRenderer.SetPositions(path);
                yield return new WaitForSeconds(1);
            }
        }
    }
}
