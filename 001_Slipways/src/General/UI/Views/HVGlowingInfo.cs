using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using UnityEngine;
using TMPro;

namespace Slipways.General.UI.Views
{
    [UsesPrefab("UI/HVGlowingInfo")]
    public class HVGlowingInfo : HeadlessView
    {
        public TextMeshProUGUI text;
        
        public ColorAssignment[] colors;

        public enum State
        {
            Normal,
            Error,
            Warning
        }
        
        [System.Serializable]
        public struct ColorAssignment
        {
            public State state;
            public Color textColor;
            public Color glowColor;
        }
        
        /// <summary>
        /// Starts as null so the first SetState always applies colours.
        /// </summary>
        Latch<State?> _lastState = (State?) null;
        
        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Labels);

        protected override void OnInitialize()
        {
            // Assigning the shared material gives this label its own material copy, so the glow
            // colour set later does not change other texts using the same font.
            text.fontMaterial = text.fontSharedMaterial;
            SetText("");
            SetState(State.Normal);
        }

        public HVGlowingInfo Stick(Transform transform, float offset)
        {
            var rt = GetComponent<RectTransform>();
            Services.Get<CanvasService>().StickTogether(rt,
                transform, Vector3.up * offset, worldOffset: false);
            return this;
        }

        public HVGlowingInfo SetState(State state)
        {
            // Colours and material are only touched when the state actually changes.
            if (_lastState.WasNot(state))
            {
                var color = ColorsFor(state);
                text.color = color.textColor;
                text.fontMaterial.SetColor(ShaderUtilities.ID_GlowColor, color.glowColor);
                text.SetMaterialDirty();
            }

            return this;
        }

        public HVGlowingInfo SetText(string newContents)
        {
            // Compares against the raw contents while the stored text carries the uppercase tags,
            // so the check does not match and the text is reassigned on every call.
            if (text.text != newContents)
                text.text = "<uppercase>" + newContents + "</uppercase>";
            return this;
        }
        
        /// <summary>
        /// Throws if no colour entry exists for the state, so each State needs one in the prefab.
        /// </summary>
        ColorAssignment ColorsFor(State state) => colors.First(ca => ca.state == state);
    }
}
