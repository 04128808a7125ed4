using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class TextMeshBackground : MonoBehaviour {
        private MeshRenderer textRenderer;
        private MeshRenderer myRenderer;
        private Vector3 MyExtents => myRenderer.bounds.extents;

        void Start() {
            // GetComponentInParent also checks this object first, so it can return this object's
            // own renderer.
            textRenderer = GetComponentInParent<MeshRenderer>();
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
