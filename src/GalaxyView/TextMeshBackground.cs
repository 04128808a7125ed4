using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class TextMeshBackground : MonoBehaviour {
        private MeshRenderer textRenderer;
        private MeshRenderer myRenderer;
        private Vector3 MyExtents => myRenderer.bounds.extents;

        void Start() {
            // GetComponentInParent also checks the object it is called on first, so the search
            // starts from the parent to skip this object's own renderer.
            textRenderer = transform.parent.GetComponentInParent<MeshRenderer>();
            myRenderer = GetComponent<MeshRenderer>();
            var textSize = textRenderer.bounds.size;

            // Widens the background by 10% per step until its half-width reaches four times the
            // text width; bounds must change with scale, or the loop never ends.
            while (MyExtents.x < textSize.x * 4) {
                transform.localScale = transform.localScale.ScaleX(1.1f);
            }
        }
    }
}
