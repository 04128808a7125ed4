/*
 * Component on the overlay prefab that exposes a device image and a binding image template for
 * ControlsOverlay to clone. AltText returns the first Text found under the template.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    public class ControlsOverlayGraphic : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Image controllerImage;

        [SerializeField]
        private UnityEngine.UI.Image bindingTemplate;

        public UnityEngine.UI.Image ControllerImage => controllerImage;

        public UnityEngine.UI.Image BindingTemplate => bindingTemplate;

        /// <summary>
        /// GetComponentInChildren without true skips inactive children, so a hidden label is not
        /// found here.
        /// </summary>
        public Text AltText => bindingTemplate.GetComponentInChildren<Text>();
    }
}
