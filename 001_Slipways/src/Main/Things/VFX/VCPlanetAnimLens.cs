/*
 * Plays a planet being turned into a lens: the globe mesh shrinks into glowing fragments while a
 * billboarded quad shows a star flash with a turning effect. Setup must run first; it caches the
 * globe renderer, blanks the glow sphere, and activates and registers the quad. StartAnimation
 * plays a sound cue, then runs two InCubic tweens from 0 to 2 over totalTime and returns the globe
 * tween.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Billboards;
using Slipways.Main.Things.GameCameras;
using UnityEngine;
using Tweener = DG.Tweening.Tweener;

namespace Slipways.Main.Things.VFX;

public class VCPlanetAnimLens : ViewComponent
{
    static readonly int GlowSphereColorP  = Shader.PropertyToID("_Tint");
    static readonly int GlowSphereSizeP   = Shader.PropertyToID("_SizeFactor");

    static readonly int DisGlowP            = Shader.PropertyToID("_Glow");
    static readonly int DisDisplacementP    = Shader.PropertyToID("_DisassemblyDisplacement");
    static readonly int DisScaleP           = Shader.PropertyToID("_DisassemblyScale");
    static readonly int DisVariationP       = Shader.PropertyToID("_DisassemblyVariation");
    static readonly int DisRotationP        = Shader.PropertyToID("_DisassemblyRotation");

    static readonly int StarStrengthP = Shader.PropertyToID("_StarStrength");
    static readonly int TurnStrengthP = Shader.PropertyToID("_TurnStrength");

    public Material slurpMaterial;

    public Vector4 peakGlow = new(1.1f, 0.7f, 1.3f);

    /// <summary>
    /// With the default 0.75, the globe scale step runs from about 0.11 s to 0.75 s.
    /// </summary>
    public float totalTime  = 0.75f;
    /// <summary>
    /// Peak turn strength, reached where the sine in the quad tween is 1, at slurpT 0.5.
    /// </summary>
    public float turnify = 9f;
    public float starify = 4f;

    HVAnimatedPlanet      _view;
    MeshRenderer          _planetRenderer;
    MaterialPropertyBlock _props;

    MeshRenderer          _vfxRenderer;
    MaterialPropertyBlock _vfxProps;

    public void Setup(HVAnimatedPlanet view)
    {
        _view = view;

        _planetRenderer = _view.Globe.GetComponent<MeshRenderer>();
        _props          = new MaterialPropertyBlock();
        SetupGlow(_view.Glow);
        SetupQuad(_view);
    }

    void SetupQuad(HVAnimatedPlanet view)
    {
        view.vfxQuadTransform.gameObject.SetActive(true);
        Services.Get<BillboardingService>().Register(view.vfxQuadTransform, ParentView);
        _vfxRenderer = view.vfxQuadRenderer;
        _vfxRenderer.sharedMaterial = slurpMaterial;
        _vfxProps = new MaterialPropertyBlock();
    }

    void SetupGlow(Transform glow)
    {
        // Renderer.material gives this glow its own material instance, so the change stays local
        // to it.
        var mat = glow.GetComponent<MeshRenderer>().material;
        mat.SetColor(GlowSphereColorP, Color.black);
        mat.SetFloat(GlowSphereSizeP,  0);
    }

    public Tween StartAnimation()
    {
        SoundCue.ActionLensifyPlanet.Play();
        // Starts after 15% of totalTime and spans 85%, so it ends together with the main tween.
        _view.globeRotator.DoScale(0, totalTime * 0.85f).SetDelay(totalTime * 0.15f).SetEase(Ease.InCubic);
        var transition = 0f;
        var slurpT = 0f;
        var tween = DOTween.To(() => transition, v =>
        {
            transition = v;
            // Glow grows with the value and holds at full peakGlow from 1 to 2.
            var glow = peakGlow * Mathf.Clamp01(v);
            _props.SetVector(DisGlowP, glow);

            // Fragment scale falls as 1 − (v/2)^0.7: about 0.38 at v = 1 and 0 at v = 2, with no
            // displacement or pull.
            var t = Mathf.Clamp01(Mathf.InverseLerp(0, 2, v));
            t = Mathf.Pow(t, 0.7f);
            _props.SetFloat(DisScaleP, 1 - t);
            _planetRenderer.SetPropertyBlock(_props);
        }, 2, totalTime).SetEase(Ease.InCubic);
        DOTween.To(() => slurpT, v =>
        {
            slurpT = v;
            // A triangle over 0–2 that is 0 at both ends and 1 at 1.2, so star strength peaks at
            // starify.
            var o = Mathf.Min(Mathf.InverseLerp(0, 1.2f, slurpT), Mathf.InverseLerp(2f, 1.2f, slurpT));
            // The sine is positive only for slurpT between 0 and 1 and is clamped to 0 from 1 to
            // 2, so the turning happens in the first half and peaks at turnify when slurpT is 0.5.
            var s = Mathf.Max(0, Mathf.Sin(slurpT * Mathf.PI));
            _vfxProps.SetFloat(StarStrengthP, o * starify);
            _vfxProps.SetFloat(TurnStrengthP, s * turnify);
            _vfxRenderer.SetPropertyBlock(_vfxProps);
        }, 2, totalTime).SetEase(Ease.InCubic);
        // Only the globe tween is returned; the quad tween runs untracked for the same length.
        return tween;
    }
}
