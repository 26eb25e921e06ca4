/*
 * Slides a HUD element between its resting position and a tucked position whenever the global game
 * state says its part should be tucked or shown.
 */
using DG.Tweening;
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.Main.States;

namespace Slipways.Main.Empires.HUDs
{
    public class VCHudMover : ViewComponent<Model>
    {
        public RectTransform target;
        public Vector2 tuckOffset = Vector2.zero;
        public HUDPart part;
        Vector2 _referencePosition;
        Latch<bool> _tucked = false;

        protected override void OnAttach()
        {
            // Captured once at attach, so the target must be in its resting place then; both
            // target positions are computed from it.
            _referencePosition = target.anchoredPosition;
            World.EventSystem.ListenTo(EventSelector.AllThings(), GameState.Events.GlobalStateChanged, this, UpdateState);
        }

        void UpdateState(GameState newState)
        {
            bool result = newState.PartTucked(part);
            if (_tucked.WasNot(result))
            {
                float v = result ? 1 : 0;
                // Killing tweens with this id stops a half-finished move before the new one
                // starts. The overshoot amount shrinks as the offset grows: an offset of length 60
                // gives 0.06 / 60 * 100 = 0.1.
                DOTween.Kill(this);
                target.DoAnchoredMove(_referencePosition + tuckOffset * v, 0.4f)
                    .SetEase(Slipways.General.Animations.Tweening.OutOvershoot(0.06f / tuckOffset.magnitude * 100f))
                    .SetId(this);
            }
        }
    }
}
