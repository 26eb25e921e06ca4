using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.Main.States;
using UnityEngine;
using UnityEngine.UI;
using Meve.Extensions;
using Slipways.General.InputMethods;

namespace Slipways.General.Gamepads.Views {
    [UsesPrefab("Gamepad/VPadNavGroupCursor")]
    public class VPadNavGroupCursor : View<PadNavGroup> {
        public GameObject frameGob;
        public RectTransform frameTransform;
        public Image frameImage;
        public float alphaTime = 0.05f;
        
        private float _alpha;
        private float _movement;
        
        public override Transform DetermineHost() {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Messages);
        }
        
        protected override void OnMount() {
            Target.ListenTo(
                Model.Events.AfterChanged,
                WhenTargetChanged
            );
            // State stack changes can hide or show gamepad navigation, so they force a refresh as
            // well.
            World.Only<StateStack>().ListenTo(
                Model.Events.AfterChanged,
                () => UpdateView(true)
            );
            UpdateView(true);
        }
        
        private void Update() => UpdateView();
        private void WhenTargetChanged() => UpdateView(true);
        
        /// <summary>
        /// Runs every frame and on every selection change. A selection change sets movement to 50,
        /// which hides the frame and resets alpha so it fades in again from zero.
        /// </summary>
        private void UpdateView(bool selectionChange = false) {
            // Check if we want to show the navigation frame or if it currently wouldn't show anything
            bool usingGamepad = GameState.Current.InputMethod == InputMethod.Gamepad;
            bool handsOffGamepadNav = GameState.Current.GamepadNavigationHidden();
            bool showing = usingGamepad && !handsOffGamepadNav && Target.Highlighted != null && Target.Highlighted.Area != null;
            
            frameGob.SetActive(showing);
            if (!showing) return;
            
            // Get rect from PadNavGroup
            Rect rect = Target.RectOf(Target.Highlighted);
            
            // Check if new position is far away from current pos, and then
            // set to 0 movement to get rid of smoothing fade effect
            // Otherwise ensure min speed to apply
            float travelDist = (frameTransform.anchoredPosition - rect.min).sqrMagnitude + (frameTransform.sizeDelta - rect.size).sqrMagnitude;
            _movement = selectionChange ? 50 :
                Mathf.Max(travelDist, _movement * 0.3f);
            frameTransform.anchoredPosition = rect.min;
            frameTransform.sizeDelta = rect.size;
            
            // If going too far, just don't show - fixes a bug that was in place for
            // too long
            if (_movement >= 50) {
                _alpha = 0;
                frameGob.SetActive(false);
                return;
            }
            
            // Alpha transition
            _alpha = Mathf.Clamp01(_alpha + Time.deltaTime / alphaTime);
            frameImage.color = frameImage.color.WithAlpha(_alpha);
        }
    }
}
