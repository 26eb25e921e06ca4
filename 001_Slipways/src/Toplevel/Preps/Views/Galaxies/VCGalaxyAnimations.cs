/*
 * Animates a galaxy-backed selection view in three ways: a mouse-driven twist around the local Z
 * axis, an entrance where the view drops into place and stops being squashed, and an exit move
 * that depends on the paging direction. A view calls Setup once with its base position, rotation,
 * size and backdrop. It then calls UpdateTwist each frame, and AnimateIn or AnimateOut when
 * paging. Every method reads the stored settings, so Setup must come first. With the
 * minimize-motion setting on, the twist target is zero and the entrance and exit leave the view in
 * place.
 */
using Meve.Worlds.Models;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.Maths;
using Slipways.General.Timing;
using Slipways.General.UI.Paged;
using Slipways.General.UserConfiguration;
using UnityEngine;
using DG.Tweening;

namespace Slipways.Toplevel.Preps.Views.Galaxies
{
    public class VCGalaxyAnimations : Meve.Worlds.Views.ViewComponent<Model>
    {
        public Vector3 dropVector;
        public float squishFactor;
        public float inDelay;

        public float parallaxTwist;

        /// <summary>
        /// Smoothing factor passed to DtLerp for the twist. Once it reaches exactly 1 the twist
        /// stops updating; it starts at the non-hovered value.
        /// </summary>
        private float _resistance = 0.98f;
        private Settings _settings;
        private float _twist;

        public class Settings
        {
            public HVGalaxyBackdrop galaxy;
            public Vector3 position;
            public Quaternion rotation;
            public float size;
        }

        public void Setup(Settings settings)
        {
            _settings = settings;
            // Starts from the current target so the first frame shows no swing.
            _twist = DesiredTwist().Item1;
        }

        public void UpdateTwist(Transform transform)
        {
            var (target, intensity) = DesiredTwist();

            // Hovering a scenario button raises the target to 1, so the twist freezes once
            // _resistance gets there.
            var targetResistance
                = World.Only<Hovering>().Hovered is VSelectorScenario ? 1f : 0.98f;
            // Weak vertical intensity pushes resistance toward 1: intensity 0.4 gives a factor of
            // sqrt(0.6)≈0.775, turning 0.98 into about 0.9955, while intensity 1 keeps the base
            // value.
            targetResistance = Mathf.Lerp(targetResistance, 1f, Mathf.Pow(1f - intensity, 0.5f));
            _resistance = Lerps.DtLerpAndSnap(_resistance, targetResistance, 0.95f, 0.001f);
            if (_resistance < 1f) _twist = Lerps.DtLerp(_twist, target, _resistance);

            // The twist is layered on top of the stored base rotation, about local Z.
            transform.localRotation = _settings.rotation * Quaternion.Euler(0, 0, _twist);
        }

        private (float target, float intensity) DesiredTwist()
        {
            if (SettingKinds.MinimizeMotion.Grab(World))
                return (0, 1);

            var screenPoint = (Vector2) Services.Get<Meve.BuiltinServices.CameraService>().Camera
                .ScreenToViewportPoint(Input.mousePosition);
            screenPoint.x = Mathf.Clamp01(screenPoint.x);
            screenPoint.y = Mathf.Clamp01(screenPoint.y);

            // Horizontal position maps linearly to twist: x=0.5 gives 0, x=1 gives
            // -parallaxTwist/2 and x=0 gives +parallaxTwist/2.
            var targetTwist = -parallaxTwist * (screenPoint.x - 0.5f);
            // Intensity stays 1 while y is within 0.35 of 0.52 (about 0.17 to 0.87) and falls off
            // outside that band; at y=0 it is 2.4-2.08=0.32.
            var intensity = 2.4f - Mathf.Abs(screenPoint.y - 0.52f) / 0.25f;
            intensity = Mathf.Clamp01(intensity);

            return (targetTwist, intensity);
        }
        

        public void AnimateIn()
        {
            var minimized = SettingKinds.MinimizeMotion.Grab(World);
            
            // With minimized motion the view starts at its final position and scale, so the tweens
            // below have nothing to move.
            transform.localPosition = _settings.position + dropVector * (minimized ? 0 : 1);
            transform.localScale = minimized ? Vector3.one : new(squishFactor, squishFactor, 1f);

            transform.DOLocalMove(_settings.position, 0.45f).SetDelay(inDelay).SetEase(Ease.OutCubic);
            // Scale lags the move by 0.03 s, and squishFactor only affects X and Y.
            transform.DOScale(1, 0.45f).SetDelay(inDelay + 0.03f).SetEase(Ease.OutCubic);

            // The backdrop goes dark at once and comes back after inDelay, with a blink normally
            // or a plain dim when motion is minimized.
            _settings.galaxy.SetBrightness(0f);
            if (!minimized) Delayed.After(inDelay, () =>
            {
                // The callback runs later, so it skips a parent view that has been destroyed or
                // discarded in the meantime.
                if (ParentView.WasDestroyed || ParentView.WasDiscarded)
                    return;

                _settings.galaxy.AnimateBlink(6f, 0.6f);
            });
            else Delayed.After(inDelay, () =>
            {
                if (ParentView.WasDestroyed || ParentView.WasDiscarded)
                    return;
                    
                _settings.galaxy.AnimateDim(1f, 0.4f);
            });
        }

        public Tween AnimateOut(PagingDirection direction, Vector2? zoomOffsetN = null)
        {
            var minimized = SettingKinds.MinimizeMotion.Grab(World);
            
            _settings.galaxy.AnimateDim(0f, direction == PagingDirection.Forward ? 0.23f : 0.25f);

            // The offset points away from the zoom point: size 2 and zoomOffsetN (0.5, 0) give
            // (-0.4, 0), which the forward move uses at 30%.
            var offset = (zoomOffsetN ?? Vector2.zero) * (-_settings.size * 0.4f);

            Vector3 moveTo;
            // Forward paging moves 3 units along -Z and slightly down; backward moves 5 along +Z
            // and up, ignoring the offset.
            if (direction == PagingDirection.Forward)
            {
                moveTo = Vector3.back * 3 + Vector3.down * 0.3f + (Vector3) offset * 0.3f;
            }
            else
            {
                moveTo = Vector3.forward * 5 + Vector3.up * 0.5f;
            }

            if (minimized)
                moveTo = Vector3.zero;
            
            // The move is returned so the owner can wait for its 0.25 s; the dim runs alongside
            // it.
            return transform.DOLocalMove(_settings.position + moveTo, 0.25f);
        }
    }
}
