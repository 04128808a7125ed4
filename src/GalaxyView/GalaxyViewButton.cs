/*
 * A world-space text button: each frame its text turns white while the galaxy camera's mouse
 * position lies inside the mesh bounds and green otherwise. HandleClickEvent raises
 * RaiseClickEvent with null args and returns true only when the click point falls inside those
 * bounds, so callers can tell whether this button took the click.
 */
using System;
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.GalaxyView {
    public class GalaxyViewButton : MonoBehaviour {
        [SerializeField] private GalaxyCamera galaxyCamera;
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private TextMesh textMesh;
        public event EventHandler RaiseClickEvent;

        /// <summary>
        /// Awake always replaces the inspector references with the components on this same object.
        /// </summary>
        void Awake() {
            textMesh = GetComponent<TextMesh>();
            meshRenderer = GetComponent<MeshRenderer>();
        }

        void Update() {
            if (meshRenderer.bounds.Contains(galaxyCamera.MousePositionInWorld)) {
                textMesh.color = Color.white;
            }
            else {
                textMesh.color = Color.green;
            }
        }

        public bool HandleClickEvent(Vector3 clickPositionInWorld) {
            if (meshRenderer.bounds.Contains(clickPositionInWorld)) {
                RaiseClickEvent?.Invoke(this, null);
                return true;
            }

            return false;
        }
    }
}
