/*
 * Shows a floating label for a planned operation that lists its costs and says whether and why it
 * is invalid or carries a warning. The label is rebuilt whenever the operation raises
 * AfterChanged. Its text and glow colors come from the colorSets entry for the current state and
 * are applied only when that state changes.
 */
using System;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.Main.Costs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Slipways.Main.Commands.Views
{
    public class VPlannedInfo : View<IPlannedOperation>
    {
        public enum InfoState { Valid, Invalid, Warning }

        [Serializable]
        public class StateColors
        {
            public InfoState key;
            public Color text;
            public Color glow;
        }

        public TextMeshProUGUI text;
        
        public Color validColor = Color.cyan;
        public Color invalidColor = Color.red;
        public Color validGlow = Color.cyan;
        public Color invalidGlow = Color.red;

        /// <summary>
        /// Needs one entry per InfoState; First throws when the current state has none.
        /// </summary>
        public StateColors[] colorSets;

        /// <summary>
        /// Remembers the last applied state so the material is updated only on a change.
        /// </summary>
        private Latch<InfoState?> _lastState;

        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Labels);

        protected override void OnInitialize()
        {
            text.fontMaterial = text.fontSharedMaterial;

            UpdateView();
            Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
        }

        /// <summary>
        /// Keeps the label attached to a world transform, shifted up by the offset.
        /// </summary>
        public void Stick(Transform transform, float offset)
        {
            var rect = GetComponent<RectTransform>();
            Services.Get<CanvasService>().StickTogether(rect, transform, Vector3.up * offset);
        }

        private void UpdateView()
        {
            var validity = Target.OperationValid();
            var valid = validity.Allowed;
            
            var state = DetermineState();
            if (_lastState.WasNot(state))
            {
                var stateColor = colorSets.First(cs => cs.key == state);
                
                text.color = stateColor.text;
                text.fontMaterial.SetColor(ShaderUtilities.ID_GlowColor, stateColor.glow);
                text.SetMaterialDirty();
            }
            
            var costsDesc = Target.PlannedCommand.Costs()
                .Select(c => c.Description())
                .Where(d => !(d is null)).JoinToString("\n");
            if (!valid)
            {
                // Only the first reason is shown; an invalid result must carry at least one
                // reason, or First throws.
                costsDesc += "\n- " + validity.Reasons.First() + " -";
            }
            if (state == InfoState.Warning)
            {
                costsDesc += $"\n- {Target.GetWarning()} -";
            }
            var additional = Target.GetAdditionalDisplayInfo();
            // Extra info is shown only for valid operations.
            if (valid && !string.IsNullOrEmpty(additional))
            {
                costsDesc += $"\n{additional}";
            }
            text.text = $"<uppercase>{costsDesc}</uppercase>";
        }
        
        /// <summary>
        /// Invalidity wins over a warning, so an invalid operation that has a warning shows the
        /// invalid colors and no warning line.
        /// </summary>
        private InfoState DetermineState()
        {
            if (!Target.OperationValid())
            {
                return InfoState.Invalid;
            }
            else if (Target.GetWarning() is not null)
            {
                return InfoState.Warning;
            }
            
            return InfoState.Valid;
        }
    }
}
