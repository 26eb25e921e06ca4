/*
 * Plays a planet collapse on an HVAnimatedPlanet copy by blending between four fixed Step poses.
 * Setup must run first: it stores the view, its globe renderer and its current spin speed, and
 * hides the glow. StartAnimation plays the sound and builds a sequence of TStep tweens. Each tween
 * calls ApplyStep, which writes the interpolated disassembly values into a property block on the
 * globe renderer and scales the view's SpinSpeed. A separately timed callback spawns the final
 * expanding ring.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Timing;
using Slipways.Main.Things.Explosions;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.VFX;

public class VCPlanetAnimCollapse : ViewComponent
{
    /// <summary>
    /// The IDs are looked up once and reused on every ApplyStep call.
    /// </summary>
    private static readonly int DisDisplacementP = Shader.PropertyToID("_DisassemblyDisplacement");
    private static readonly int DisScaleP = Shader.PropertyToID("_DisassemblyScale");
    private static readonly int DisVariationP = Shader.PropertyToID("_DisassemblyVariation");
    private static readonly int DisRotationP = Shader.PropertyToID("_DisassemblyRotation");
    private static readonly int DisGlowP = Shader.PropertyToID("_Glow");
    
    public HVExpandingRing.Settings finalRing = new();

    private HVAnimatedPlanet _view = null!;
    private MeshRenderer _planetRenderer = null!;
    private MaterialPropertyBlock _props = null!;
    private float _baseSpin;

    public void Setup(HVAnimatedPlanet view)
    {
        _view = view;
        _planetRenderer = _view.Globe.GetComponent<MeshRenderer>();
        // Every step's spin is a multiplier on this captured speed, not on the value changed by
        // earlier steps.
        _baseSpin = _view.SpinSpeed;
        _view.Glow.gameObject.SetActive(false);
        _props = new MaterialPropertyBlock();
    }
    
    public Tween StartAnimation()
    {
        SoundCue.ActionCollapse.Play();
        
        // The timeline is 0.6s to Step1, 0.4s to Step2, a 0.4s hold, then 1.0s to Step3, for 2.4s
        // in total.
        var seq = DOTween.Sequence()
            .Append(TStep(Initial, Step1, 0.6f).SetEase(Ease.InOutSine))
            .Append(TStep(Step1, Step2, 0.4f).SetEase(Ease.InOutCirc))
            .AppendInterval(0.4f)
            .Append(TStep(Step2, Step3, 1.0f).SetEase(Ease.OutCubic));
        // At 1.4s the hold ends and the final shrink begins. This callback sits outside the
        // returned sequence, so it checks whether the view was destroyed or discarded before
        // spawning the ring.
        Delayed.After(1.4f, () =>
        {
            if (ParentView.WasDestroyed || ParentView.WasDiscarded) return;
            var viewSystem = Services.Get<ViewSystem>();
            var ring = viewSystem.SpawnHeadless<HVExpandingRing>().Setup(transform.position, finalRing);
            ring.transform.Rotate(Vector3.right, 20f);
        });

        return seq;
    }

    /// <summary>
    /// Each call makes its own 0-to-1 tween, and the sequence's eases shape that transition value.
    /// </summary>
    private DG.Tweening.Tween TStep(Step from, Step to, float time)
    {
        float t = 0f;
        return DOTween.To(() => t, (v) =>
        {
            t = v;
            ApplyStep(from, to, v);
        }, 1f, time);
    }

    private void ApplyStep(Step from, Step to, float transition)
    {
        _props.SetFloat(DisDisplacementP, Mathf.Lerp(from.displacement, to.displacement, transition));
        _props.SetFloat(DisScaleP, Mathf.Lerp(from.scale, to.scale, transition));
        _props.SetFloat(DisVariationP, Mathf.Lerp(from.variation, to.variation, transition));
        _props.SetFloat(DisRotationP, Mathf.Lerp(from.rotation, to.rotation, transition));
        _props.SetVector(DisGlowP, Vector4.Lerp(from.glow, to.glow, transition));
        // Step1's -1 reverses the spin, Step2's 8 makes it eight times faster than the base speed,
        // and Step3's 0 stops it.
        _view.SpinSpeed = _baseSpin * Mathf.Lerp(from.spin, to.spin, transition);
        _planetRenderer.SetPropertyBlock(_props);
    }
    
    public class Step
    {
        public float displacement;
        public float scale;
        public float spin;
        public float variation;
        public float rotation;
        public Vector4 glow;
    }

    /// <summary>
    /// The unset variation and rotation default to 0, so the animation starts from the undisturbed
    /// planet.
    /// </summary>
    private static readonly Step Initial = new Step
    {
        displacement = 0f,
        scale = 1f,
        spin = 1f,
        glow = Vector4.zero
    };

    private static readonly Step Step1 = new Step
    {
        displacement = 0.2f,
        scale = 0.8f,
        spin = -1f,
        variation = 0.1f,
        rotation = 0.2f,
        glow = new Vector4(0.2f, 0.1f, 0f)
    };

    private static readonly Step Step2 = new Step
    {
        displacement = -0.55f,
        scale = 0.6f,
        spin = 8f,
        variation = 0.2f,
        glow = new Vector4(1.1f, 0.6f, 0.3f)
    };

    /// <summary>
    /// A scale of 0.01 leaves the fragments almost invisible by the end of the animation.
    /// </summary>
    private static readonly Step Step3 = new Step
    {
        displacement = 0.4f,
        scale = 0.01f,
        spin = 0f,
        variation = 0.4f,
        rotation = 1f,
        glow = Vector4.zero
    };
}
