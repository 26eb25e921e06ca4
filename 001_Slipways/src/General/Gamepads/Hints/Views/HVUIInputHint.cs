/*
 * Shows one UI-anchored hint icon. On spawn it sets the icon, finds the anchor transform through
 * the hint's UIHintLocation, reparents itself under that anchor without keeping world position,
 * and then applies the relative positioning.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.Gamepads.Hints.Views {
    [UsesPrefab("Gamepad/HVUIInputHint")]
    public class HVUIInputHint : HeadlessView {
        public RectTransform mainTransform;
        public Image iconImage;
        public float size = 50;
        
        private InputHint _hint;
        
        public static HVUIInputHint Spawn(ViewSystem views, InputHint hint) {
            var hv = views.SpawnHeadless<HVUIInputHint>();
            hv.Setup(hint);
            return hv;
        }
        
        private void Setup(InputHint hint) {
            _hint = hint;
            G.IconResolver.SetOnImage(iconImage, _hint.Icon, size);
            
            // Only hints with a UIHintLocation may reach this point. VInputHintsForUI filters for
            // them, and any other location type would fail this cast.
            UIHintLocation ul = (UIHintLocation)hint.Location;
            RectTransform anchor = ul.AnchorLocator(World);
            mainTransform.SetParent(anchor, false);
            ul.RelativePosition.ApplyTo(mainTransform);
        }
    }
}
