/*
 * Draws the ring for one gate slot and ties its lifetime to an owning model: Spawn discards the
 * slot once that model is discarded. OnMount builds the ring from a shared unit ring mesh scaled
 * to radius and creates the property block that SetBrightness writes, so every other method needs
 * mounting first. Blink, show and hide all change brightness through SetBrightness. Every tween is
 * tagged with the slot itself, so starting one animation kills whichever was running.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using UnityEngine;
using Meve.Worlds.Views;
using Slipways.General.Maths;
using Slipways.Rendering.Meshes;
using Slipways.Rendering.Holograms;
using Meve.Extensions;
using Slipways.General.Animations;
using System.Linq;

namespace Slipways.Main.Things.Structures.Views.Individual
{
    /// <summary>
    /// A holographic ring marking one gate slot of a structure. Its brightness can be set
    /// directly or blinked, and it can be animated in and out of view.
    /// </summary>
    [UsesPrefab("Campaign/HVGateSlot")]
    public class HVGateSlot : HeadlessView
    {
        /// <summary>
        /// Copied into _baseScale on mount, so changing it afterwards does not resize the ring.
        /// </summary>
        public float radius = 0.5f;

        public Material ringMaterial;

        private GameObject _ringGob;
        private MeshRenderer _ringRenderer;
        private MaterialPropertyBlock _props;
        private float _baseScale;
        private float _brightness = 1f;
        /// <summary>
        /// Shared by show, hide and blink; a blink is skipped while the latch's value is false.
        /// </summary>
        private Latch<bool> _visible = true;

        private static readonly int SolidMultiplierP = Shader.PropertyToID("_SolidMultiplier");
        private static readonly int GradientMultiplierP = Shader.PropertyToID("_GradientMultiplier");
        private static readonly int SolidThresholdP = Shader.PropertyToID("_SolidThreshold");
        private static readonly int GradientThresholdP = Shader.PropertyToID("_GradientThreshold");

        public static HVGateSlot Spawn(ViewSystem views, Transform parent, IModel owner)
        {
            var slot = views.SpawnHeadless<HVGateSlot>(parent);
            owner.ListenTo(Model.Events.AfterDiscarded, () => slot.Discard(false), owner);
            return slot;
        }

        protected override void OnMount()
        {
            var ring = World.Only<CommonMeshes>().NormalizedFullRing;
            _ringGob = MeshGeneration.CreateGameObjectForRendering(ring, ringMaterial, transform);
            _baseScale = radius;
            _ringGob.transform.localScale = radius * Vector3.one;
            DVHologramBehavior.UseOriginalMaterialOn(_ringGob);
            _ringRenderer = _ringGob.GetComponent<MeshRenderer>();
            _props = new MaterialPropertyBlock();
        }

        /// <summary>
        /// Maps one brightness onto four shader properties; at 0.5 the solid multiplier is 0.5, the
        /// gradient multiplier max(0, 1 + (0.5 - 1) * 2) = 0, the solid threshold Lerp(1, 0.91,
        /// 0.5) = 0.955 and the gradient threshold 0.7; at 2 the gradient multiplier is 3 and the
        /// thresholds stay at 0.91 and 0.4.
        /// </summary>
        public void SetBrightness(float brightness)
        {
            _brightness = brightness;
            _props.SetFloat(SolidMultiplierP, brightness);
            _props.SetFloat(GradientMultiplierP, Mathf.Max(0, 1f + (brightness - 1f) * 2));
            var solid = brightness >= 1f
                ? 0.91f
                : Mathf.Lerp(1f, 0.91f, brightness);
            _props.SetFloat(SolidThresholdP, solid);
            var gradient = brightness >= 1f
                ? 0.4f
                : Mathf.Lerp(1f, 0.4f, brightness);
            _props.SetFloat(GradientThresholdP, gradient);
            _ringRenderer.SetPropertyBlock(_props);
        }

        /// <summary>One-shot: snap to a maximum brightness, then ease back to full brightness
        /// over a second.</summary>
        public void AnimateBlink(float maximum, float target)
        {
            if (!_visible.Value)
            {
                return;
            }
            DOTween.Kill(this);
            SetBrightness(maximum);
            // Eases from the current value back to 1 over one second; SetBrightness keeps
            // _brightness in step, so the getter always reads the live value.
            DOTween.To(() => _brightness, SetBrightness, 1f, 1f).SetEase(Ease.OutSine).SetId(this);
        }

        public void AnimateVisibility(bool visible)
        {
            if (visible)
            {
                AnimateShow();
            }
            else
            {
                AnimateHide();
            }
        }

        public void AnimateHide()
        {
            if (!_visible.WasNot(false))
            {
                return;
            }
            DOTween.Kill(this);
            // Grows the ring to 2.3 times its base scale while fading to 0, both over half a
            // second; the ring is deactivated only when the fade completes.
            _ringGob.transform.DoScale(_baseScale * 2.3f, 0.5f).SetEase(Ease.OutSine).SetId(this);
            DOTween.To(() => _brightness, SetBrightness, 0f, 0.5f).SetEase(Ease.OutSine).SetId(this)
                .OnComplete(() => _ringGob.SetActive(false));
        }

        public void AnimateShow()
        {
            if (!_visible.WasNot(true))
            {
                return;
            }
            // Killing the tagged tweens also stops a pending hide, so its completion callback
            // cannot deactivate the ring after it is shown again.
            DOTween.Kill(this);
            _ringGob.transform.localScale = _baseScale * Vector3.one;
            SetBrightness(1);
            _ringGob.SetActive(true);
        }
    }
}
