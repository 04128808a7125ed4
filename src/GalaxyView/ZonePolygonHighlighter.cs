using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.GalaxyView
{
    /// <summary>
    /// Highlights the underlying zone polygon if the mouse is hovering over it.
    /// </summary>
    public class ZonePolygonHighlighter : MonoBehaviour
    {
        #region Inspector set

        /// <summary>
        /// Polygon whose inside is to be highlighted.
        /// </summary>
        [SerializeField]
        private ZonePolygon zonePolygon;

        /// <summary>
        /// Line renderer to change.
        /// </summary>
        [SerializeField]
        private LineRenderer lineRenderer;

        /// <summary>
        /// Camera which to use to get the position of the mouse cursor.
        /// </summary>
        [SerializeField]
        private GalaxyCamera galaxyCamera;

        #endregion Inspector set

        #region Unity interface

        /// <summary>
        /// Falls back to components on this object when the inspector fields are left empty, so
        /// both must exist here or Awake throws on the gradient read below.
        /// </summary>
        private void Awake()
        {
            if (zonePolygon == null)
            {
                zonePolygon = GetComponent<ZonePolygon>();
            }

            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
            }

            // Save the original color.
            originalColor = lineRenderer.colorGradient;

            // Create a pure white color.
            replacementColor = new Gradient
                                   {
                                       mode = GradientMode.Fixed, 
                                       colorKeys = new[] { new GradientColorKey(Color.white, 0f) }, 
                                       alphaKeys = new[] { new GradientAlphaKey(255, 0f) }
                                   };
        }

        /// <summary>
        /// Called once per frame. Check if mouse is inside the polygon, and then change the line renderer's colors if so.
        /// </summary>
        private void LateUpdate()
        {
            // Runs in LateUpdate so the camera's mouse position for this frame is already settled;
            // the Y axis is dropped because the polygon test works in the XZ plane.
            lineRenderer.colorGradient = zonePolygon.IsInside(galaxyCamera.MousePositionInWorld.WithoutY())
                                             ? replacementColor
                                             : originalColor;
        }

        #endregion Unity interface

        #region Fields

        /// <summary>
        /// Original gradient - saved when initialized.
        /// </summary>
        private Gradient originalColor;

        /// <summary>
        /// What to replace the original color with.
        /// </summary>
        private Gradient replacementColor;

        #endregion Fields
    }
}
