/*
 * Picks sprites for Rewired controllers from lookup lists filled in the Inspector. For a device
 * picture, the Sony list keyed by controller name is checked first, then the list keyed by
 * controller type, and then a generic sprite is used. For a button or key glyph, mouse and
 * keyboard use their own lists. Controllers named in the Sony list use the DualSense glyphs. Other
 * controllers try the Xbox list and then the standardized Xbox list. Null is returned when nothing
 * matches, so callers can show text instead.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using Rewired;
using UnityEngine;

namespace LORVEVEX.ShipHUD
{
    public class ControlsGlyphMapper : MonoBehaviour
    {
        private static readonly string PackDir = "Assets/Contrib/Controller Icons Pack";
        private static readonly string IconSize = "@2x";

        [SerializeField]
        private List<SerializableKeyValuePair<ControllerType, Sprite>> deviceSprites;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> sonyControllers;

        [SerializeField]
        private Sprite genericControllerSprite;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> xboxGlyphs;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> dualSenseGlyphs;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> standardizedSonyGamepadGlyphs;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> standardizedXboxGamepadGlyphs;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> keyboardGlyphs;

        [SerializeField]
        private List<SerializableKeyValuePair<string, Sprite>> mouseGlyphs;

        public List<SerializableKeyValuePair<ControllerType, Sprite>> DeviceSprites => deviceSprites;

        public List<SerializableKeyValuePair<string, Sprite>> SonyControllers => sonyControllers;

        public Sprite GetControllerOverlayTexturePath(Controller controller)
        {
            if (sonyControllers.Any(e => e.Key == controller.name))
            {
                return sonyControllers.Where(e => e.Key == controller.name).Select(e => e.Value).Single();
            }

            if (deviceSprites.Any(e => e.Key == controller.type))
            {
                return deviceSprites.Where(e => e.Key == controller.type).Select(e => e.Value).Single();
            }

            return genericControllerSprite;
        }

        [CanBeNull]
        public Sprite ResolveGlyph(string elementIdentifierName, string controllerName, ControllerType controllerType)
        {
            if (controllerType == ControllerType.Mouse)
            {
                // The mouse list is read without a presence check, unlike the keyboard branch
                // below.
                return MapHelper.MapGet(elementIdentifierName, mouseGlyphs);
            }

            if (controllerType == ControllerType.Keyboard)
            {
                if (MapHelper.MapHas(elementIdentifierName, keyboardGlyphs))
                {
                    return MapHelper.MapGet(elementIdentifierName, keyboardGlyphs);
                }

                return null;
            }

            if (sonyControllers.Any(e => e.Key == controllerName))
            {
                // A name match in the Sony list is enough to choose DualSense glyphs for every
                // element of that controller.
                return MapHelper.MapGet(elementIdentifierName, dualSenseGlyphs);
            }

            // The Xbox list takes priority over the standardized Xbox list when both contain the
            // element name.
            if (MapHelper.MapHas(elementIdentifierName, xboxGlyphs))
            {
                return MapHelper.MapGet(elementIdentifierName, xboxGlyphs);
            }

            if (MapHelper.MapHas(elementIdentifierName, standardizedXboxGamepadGlyphs))
            {
                return MapHelper.MapGet(elementIdentifierName, standardizedXboxGamepadGlyphs);
            }

            return null;
        }
    }
}
