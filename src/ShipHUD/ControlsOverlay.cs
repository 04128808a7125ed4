/*
 * Shows input prompts for Rewired actions on a panel that tips up into view and back down. Show
 * turns action ids or names into the player's element maps and destroys earlier output, keeping
 * the template. It then builds one graphic per controller name, with a binding image for each
 * modifier key and for the element, and falls back to a text label when no glyph exists. Show sets
 * the target angle to 0 and Hide sets it to 90. MoveRoutine rotates toward the target each frame.
 * Start waits until the end of the frame before reading the glyph mapper from RootLogic, and Show
 * needs it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.UnityExtensions;
using Rewired;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ShipHUD
{
    public class ControlsOverlay : MonoBehaviour
    {
        /// <summary>
        /// Rotation about X: 90° is the collapsed position and 0° is fully shown.
        /// </summary>
        private static readonly float FullDownAngle = 90f;
        /// <summary>
        /// A full 90° swing takes 90 / 600 = 0.15 s.
        /// </summary>
        private static readonly float RotationSpeed = 600f; // In degrees/sec.

        [SerializeField]
        private bool isStatic;

        [SerializeField]
        private ControlsOverlayGraphic graphicTemplate;

        private ControlsGlyphMapper glyphs;

        private float targetAngle = FullDownAngle;
        /// <summary>
        /// Both angles start collapsed, so nothing moves until Show is called.
        /// </summary>
        private float currentAngle = FullDownAngle;

        IEnumerator Start()
        {
            // Enough time for RootLogic to initialize correctly.
            yield return new WaitForEndOfFrame();

            glyphs = RootLogic.Instance.ControlsGlyphMapper;

            if (!isStatic)
            {
                // Start in collapsed state.
                transform.localRotation = Quaternion.Euler(FullDownAngle, 0, 0);

                // Static overlays never start the routine, so Show and Hide only change
                // targetAngle and have no visible effect.
                StartCoroutine(MoveRoutine());
            }
        }

        /// <summary>
        /// Displays overlay for the given actions.
        /// </summary>
        /// <param name="actions">List of action IDs.</param>
        public void Show(params string[] actions) =>
            Show(
                actions
                    .SelectMany(action => RootLogic.Player.controllers.maps.ElementMapsWithAction(action, false)).ToList()
            );

        /// <summary>
        /// Displays overlay for the given actions.
        /// </summary>
        /// <param name="actions">List of action IDs.</param>
        public void Show(params int[] actions) =>
            Show(
                actions
                    .SelectMany(action => RootLogic.Player.controllers.maps.ElementMapsWithAction(action, false)).ToList()
            );

        /// <summary>
        /// Displays overlay for the given actions.
        /// </summary>
        /// <param name="actions">List of action IDs.</param>
        private void Show(ICollection<ActionElementMap> actions)
        {
            // Unity's Destroy takes effect at the end of the frame. The template is kept because
            // every graphic is cloned from it.
            transform.Children()
                .Where(c => c != graphicTemplate.transform)
                .ForEach(c => Destroy(c.gameObject));

            // Because we have a mix of digital and combined axis, there can be
            // overlap in actions returned. Track seen labels to avoid
            // duplicates.
            var seenLabels = new HashSet<string>();

            // Keyed by controller name, so two controllers that report the same name share one
            // graphic.
            var deviceOverlayGraphics = new Dictionary<string, ControlsOverlayGraphic>();
            foreach (ActionElementMap action in actions)
            {
                Controller controller = action.controllerMap.controller;
                string identifierName = action.elementIdentifierName;

                // If the same element is bound to both a digital action and an axis action, it
                // produces the same key twice, and the second one is skipped.
                var key = controller.name + "|" + identifierName;
                if (seenLabels.Contains(key))
                {
                    continue;
                }

                seenLabels.Add(key);

                // Retrieve overlay graphic for device - ensures each device is only displayed once.
                ControlsOverlayGraphic overlayGraphic;
                if (deviceOverlayGraphics.ContainsKey(controller.name))
                {
                    overlayGraphic = deviceOverlayGraphics[controller.name];
                }
                else
                {
                    overlayGraphic = Instantiate(graphicTemplate, transform);
                    overlayGraphic.ControllerImage.sprite = glyphs.GetControllerOverlayTexturePath(controller);
                    deviceOverlayGraphics.Add(controller.name, overlayGraphic);
                }

                overlayGraphic.gameObject.SetActive(true);

                // Modifier images are spawned before the element image, so they come first in
                // sibling order within the binding container.
                SpawnImageForModifierKey(action.modifierKey1, controller.name, controller.type,
                    overlayGraphic.BindingTemplate);
                SpawnImageForModifierKey(action.modifierKey2, controller.name, controller.type,
                    overlayGraphic.BindingTemplate);
                SpawnImageForModifierKey(action.modifierKey3, controller.name, controller.type,
                    overlayGraphic.BindingTemplate);
                SpawnBindingImage(identifierName, controller.name, controller.type, overlayGraphic.BindingTemplate);
            }

            // Insert dummy data to get the mouse binding to display for Yaw.
            if (actions.Any() && actions.First().actionDescriptiveName == "Yaw")
            {
                var overlayGraphic = Instantiate(graphicTemplate, transform);
                overlayGraphic.gameObject.SetActive(true);

                overlayGraphic.ControllerImage.sprite = glyphs.DeviceSprites
                    .Where(e => e.Key == ControllerType.Mouse)
                    .Select(e => e.Value).First();

                // The modifier for the mouse entry is on the keyboard.
                SpawnImageForModifierKey(ModifierKey.Alt, "Keyboard", ControllerType.Keyboard,
                    overlayGraphic.BindingTemplate);
                // This string must match a key in the mouse glyph list, or the label falls back to
                // text.
                SpawnBindingImage("Mouse Horizontal", "Mouse", ControllerType.Mouse, overlayGraphic.BindingTemplate);
            }

            // The new content is built before this assignment. MoveRoutine then tips the panel up
            // over the following frames.
            targetAngle = 0;
        }

        public void Hide()
        {
            targetAngle = FullDownAngle;
        }

        private void SpawnImageForModifierKey(ModifierKey modifierKey, string controllerName,
            ControllerType controllerType,
            UnityEngine.UI.Image bindingTemplate)
        {
            if (modifierKey == ModifierKey.None)
            {
                return;
            }

            // For example, ModifierKey.Shift becomes "Left Shift", so a modifier is always shown
            // as the left-hand key.
            SpawnBindingImage($"Left {modifierKey}", controllerName, controllerType, bindingTemplate);
        }

        private void SpawnBindingImage(string identifierName, string controllerName, ControllerType controllerType,
            UnityEngine.UI.Image bindingTemplate)
        {
            // The image is parented beside the template in the same container, so each binding
            // stacks with its siblings.
            UnityEngine.UI.Image bindingImageGraphic = Instantiate(bindingTemplate, bindingTemplate.transform.parent);
            bindingImageGraphic.gameObject.SetActive(true);
            Sprite resource = glyphs.ResolveGlyph(identifierName, controllerName, controllerType);
            if (resource != null)
            {
                bindingImageGraphic.sprite = resource;
            }
            else
            {
                // The image is disabled and a child Text shows the raw element name instead.
                // Passing true to GetComponentInChildren finds the label even while it is
                // inactive.
                bindingImageGraphic.enabled = false;
                var altText = bindingImageGraphic.GetComponentInChildren<UnityEngine.UI.Text>(true);
                altText.gameObject.SetActive(true);
                altText.text = identifierName;
            }
        }

        private IEnumerator MoveRoutine()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                float currentDelta = targetAngle - currentAngle;
                // Once the target is reached, the loop idles without touching the transform.
                if (Mathf.Abs(currentDelta) < 0.001f)
                {
                    continue;
                }

                // At 60 fps the step is about 600 × 0.0167 ≈ 10°, so a full 90° swing takes about
                // 9 frames.
                float theoreticalDelta = RotationSpeed * Time.deltaTime;
                if (Mathf.Abs(currentDelta) <= theoreticalDelta)
                {
                    // Avoid overshooting target.
                    currentAngle = targetAngle;
                }
                else
                {
                    currentAngle += theoreticalDelta * Mathf.Sign(currentDelta);
                }

                transform.localRotation = Quaternion.Euler(currentAngle, 0, 0);
            }
        }
    }
}
