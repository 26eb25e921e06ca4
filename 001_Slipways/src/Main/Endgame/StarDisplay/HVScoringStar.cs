/*
 * Shows one end-game scoring star and animates it into its current variant. Setup stores the
 * shared Settings, creates the property block and places the view. Every later change goes through
 * AnimateTo, which records the variant at once but swaps materials and scale only inside its
 * delayed callback. That callback then hands off to AnimateTween for motion, particles, sound and
 * lighting. Position and rotation tweens carry this view as their id, so each new animation first
 * kills the ones still running.
 */
using System;
using System.Linq;
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Timing;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Endgame.StarDisplay;

[UsesPrefab("End/HVScoringStar")]
public class HVScoringStar : HeadlessView
{
    /// <summary>
    /// Resolved once and shared by all instances; used both to read the body material's intensity
    /// and to write the property block.
    /// </summary>
    private static readonly int LightIntensityP = Shader.PropertyToID("_LightingIntensity");

    public Transform starTransform;
    public MeshRenderer starRenderer;
    public ParticleSystem particles;
    public StarVariant[] variants;

    private Settings _settings;
    private MaterialPropertyBlock _props;

    public Settings CurrentSettings => _settings;

    public void Setup(Settings settings)
    {
        _settings = settings;
        _props = new MaterialPropertyBlock();
        transform.localPosition = settings.position;
        AnimateTo(_settings.variant, 0f);
    }

    public void AnimateTo(char variant, float delay)
    {
        // Stored before the delay, so CurrentSettings already reports the new variant while the
        // old look is still on screen.
        _settings.variant = variant;

        Delayed.After(delay, () =>
        {
            // The callback can fire after the view is gone, and touching its renderer then would
            // fail.
            if (WasDestroyed || WasDiscarded)
            {
                return;
            }

            // Matches on the first character of each key only; First throws if no variant matches,
            // and an empty key throws on indexing.
            var variantSet = variants.First(v => v.key[0] == variant);
            // Slot 0 gets the fringe and slot 1 the body, in the renderer's material order.
            starRenderer.sharedMaterials = new[] { variantSet.fringe, variantSet.body };
            starTransform.localScale = Vector3.one * variantSet.size;

            AnimateTween(variant);
        });
    }

    private void AnimateTween(char variant)
    {
        var config = World.Only<IGameGovernor>().GameConfig;

        // Removes running tweens tagged with this view, so a quick second AnimateTo does not fight
        // the first.
        DOTween.Kill(this);
        var camera = Services.Get<CameraService>().Camera;

        var variantSet = variants.First(v => v.key[0] == variant);
        var cameraForward = camera.transform.forward;
        // The '-' variant only slides in from 4 units along the camera's forward axis in 0.15 s,
        // with no particles, sound or light change.
        if (variant == '-')
        {
            starTransform.localPosition = cameraForward * 4f;
            starTransform.DOLocalMove(Vector3.zero, 0.15f).SetId(this);
            return;
        }

        {
            var burst = particles.emission.GetBurst(0);
            burst.count = variantSet.particleCount;
            particles.emission.SetBurst(0, burst);

            var gradient = new ParticleSystem.MinMaxGradient(variantSet.particlesColorLight,
                variantSet.particlesColorDark);
            var particleMain = particles.main;
            particleMain.startColor = gradient;
            particles.Play();

            if (!config.PreviewMode)
            {
                SoundCue.EndgameStar.Trigger().Play();
            }

            // Example: at local position (100, 0, 0) with camera forward (0, 0, 1), startPos is
            // (100, 0, -40) and the star begins at (2.5, 0, -1). That is 2.5% of its position
            // outward and one unit against the camera's forward, before it moves back to the
            // origin.
            var startPos = transform.localPosition - cameraForward * 40f;
            starTransform.localPosition = startPos * 0.025f;
            starTransform.localRotation = Quaternion.Euler(-240f, 0f, 0f);

            // The material's own intensity is the end value, and the block starts at
            // entryIntensity; both go to DoPropertyBlock with 0.35 s.
            var originalTargetLight = variantSet.body.GetFloat(LightIntensityP);
            _props.SetFloat(LightIntensityP, variantSet.entryIntensity);
            starRenderer.DoPropertyBlock(_props, LightIntensityP, originalTargetLight, 0.35f);
        }
        {
            // Tweening the raw angle keeps the full 240-degree turn. Since -240 and 120 degrees
            // are the same orientation, a tween between two rotations could take the shorter way.
            var angle = -240f;
            DOTween.To(() => angle, v =>
            {
                angle = v;
                starTransform.localRotation = Quaternion.Euler(angle, 0f, 0f);
            }, 0f, duration: 0.3f).SetId(this);
        }
        starTransform.DOLocalMove(Vector3.zero, 0.3f)
            .SetEase(Ease.OutCirc)
            .SetId(this);
    }

    [Serializable]
    public class StarVariant
    {
        public string key;
        public Material body;
        public Material fringe;

        public float entryIntensity;
        public Color particlesColorLight;
        public Color particlesColorDark;
        /// <summary>
        /// Written into the count of the first particle burst.
        /// </summary>
        public float particleCount;
        public float size = 1f;
    }

    public class Settings
    {
        public Vector3 position;
        public char variant;
    }
}
