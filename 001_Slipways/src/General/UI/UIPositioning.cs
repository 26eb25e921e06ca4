/*
 * Carries optional RectTransform layout values (anchors, offset and pivot). They can be read from
 * a RectTransform or from a dictionary and written back to a RectTransform. Unset members stay
 * null and ApplyTo skips them, so a partial spec changes only what it names.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.General.UI
{
    public class UIPositioning
    {
        public Vector2? AnchorMin { get; set; }
        public Vector2? AnchorMax { get; set; }

        public Vector2? Anchor
        {
            // Reads AnchorMin first and falls back to AnchorMax. The setter writes both, giving a
            // single-point anchor.
            get => AnchorMin ?? AnchorMax;
            set
            {
                AnchorMin = value;
                AnchorMax = value;
            }
        }

        public Vector2? Offset { get; set; }
        public Vector2? Pivot { get; set; }

        public static UIPositioning From(IDictionary<object, object> dict)
        {
            var uipos = new UIPositioning();
            return uipos.FillFieldsFromPythonDict(dict);
        }

        public static UIPositioning From(RectTransform rt) => new UIPositioning
        {
            AnchorMin = rt.anchorMin,
            AnchorMax = rt.anchorMax,
            Offset = rt.anchoredPosition,
            Pivot = rt.pivot
        };
        
        /// <summary>
        /// Casts its argument, so anything that is not an IDictionary&lt;object, object&gt; throws
        /// InvalidCastException.
        /// </summary>
        public static object NestedConversion(object dict) => From((IDictionary<object, object>) dict);

        public void ApplyTo(RectTransform rt)
        {
            if (AnchorMin.HasValue) rt.anchorMin = AnchorMin.Value;
            if (AnchorMax.HasValue) rt.anchorMax = AnchorMax.Value;
            if (Pivot.HasValue) rt.pivot = Pivot.Value;
            if (Offset.HasValue) rt.anchoredPosition = Offset.Value;
        }

        public void ApplyTo(Component c) => ApplyTo(c.GetComponent<RectTransform>());

        public void Stretch()
        {
            // Anchors from (0,0) to (1,1) make the rect follow the parent's full bounds. Offset
            // and Pivot are left as they are.
            AnchorMin = Vector2.zero;
            AnchorMax = Vector2.one;
        }
    }
}
