using UnityEngine;

namespace LORVEVEX.Utility
{
    [RequireComponent(typeof(MeshRenderer))]
    public class ColoredMaterial : MonoBehaviour
    {
        [SerializeField] private Color color;
        private MeshRenderer meshRenderer;

        public Color Color
        {
            get => color;
            set => color = value;
        }

        /// <summary>
        /// Runs once before Update, which pushes the serialized colour to the material every frame.
        /// </summary>
        private void Awake()
        {
            meshRenderer = GetComponent<MeshRenderer>();

            // Duplicate the material -- without this, all of the colored marks
            // would be changed when we just change one material
            meshRenderer.material = new Material(meshRenderer.material);
        }

        private void Update()
        {
            meshRenderer.material.color = color;
        }
    }
}
