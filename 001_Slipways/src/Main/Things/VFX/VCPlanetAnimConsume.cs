/*
 * Plays a planet being consumed: the globe mesh breaks into shrinking, glowing fragments that
 * spread and are pulled toward a given point, while a billboarded quad shows a star-shaped flash.
 * Setup must run before StartAnimation, because it caches the globe renderer, blanks the glow
 * sphere, and activates and registers the quad. StartAnimation then runs two tweens side by side,
 * each taking a value from 0 to 2 over totalTime. One writes the globe's property block and the
 * other writes the quad's, and only the globe tween is returned.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Billboards;
using Slipways.Main.Things.GameCameras;
using UnityEngine;
using Tweener = DG.Tweening.Tweener;

namespace Slipways.Main.Things.VFX;

public class VCPlanetAnimConsume : ViewComponent
{
    static readonly int GlowSphereColorP  = Shader.PropertyToID("_Tint");
    static readonly int GlowSphereSizeP   = Shader.PropertyToID("_SizeFactor");

    static readonly int DisGlowP            = Shader.PropertyToID("_Glow");
    static readonly int DisDisplacementP    = Shader.PropertyToID("_DisassemblyDisplacement");
    static readonly int DisScaleP           = Shader.PropertyToID("_DisassemblyScale");
    static readonly int DisVariationP       = Shader.PropertyToID("_DisassemblyVariation");
    static readonly int DisRotationP        = Shader.PropertyToID("_DisassemblyRotation");
    static readonly int DisPullP            = Shader.PropertyToID("_DisassemblyPullStrength");
    static readonly int DisPullDirP         = Shader.PropertyToID("_DisassemblyPullDir");
    static readonly int DisPullPinchP       = Shader.PropertyToID("_DisassemblyPullPinch");

    static readonly int StarStrengthP = Shader.PropertyToID("_StarStrength");
    static readonly int TurnStrengthP = Shader.PropertyToID("_TurnStrength");

    /// <summary>
    /// Assigned to the quad as its sharedMaterial; values that change each frame go through
    /// _vfxProps instead of editing this material.
    /// </summary>
    public Material slurpMaterial;

    public Vector4 peakGlow = new(1.1f, 0.7f, 1.3f);

    public float totalTime  = 0.75f;
    public float starify = 4f;

    public float fragmentSize = 0.25f;
    public float expansion  = 1f;

    public float pullLength = 0.2f;
    public float pinch = 2f;
    public float pullRamp = 2f;
    /// <summary>
    /// Measured on the 0–2 tween value, not in seconds: with 0.4 the pull starts once the value
    /// passes 0.4.
    /// </summary>
    public float pullDelay = 0.4f;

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
        // Renderer.material gives this renderer its own material instance, so zeroing tint and
        // size here touches only this glow sphere.
        var mat = glow.GetComponent<MeshRenderer>().material;
        mat.SetColor(GlowSphereColorP, Color.black);
        mat.SetFloat(GlowSphereSizeP,  0);
    }

    public Tween StartAnimation(Vector3 pullTowards)
    {
        // Unit direction from the planet to the target, scaled to pullLength; if the two points
        // coincide, the direction is the zero vector.
        var pullDir = (pullTowards - _view.transform.position).normalized;
        pullDir *= pullLength;
        // Delay and length are fractions of totalTime: the shrink starts at 20% and spans 65%, so
        // changing totalTime rescales it along with the main tween.
        _view.globeRotator.DoScale(0, totalTime * 0.65f).SetDelay(totalTime * 0.2f).SetEase(Ease.InCubic);
        var transition = 0f;
        var slurpT = 0f;
        // These three values stay fixed for the whole run, so they are written once here rather
        // than in each update.
        _props.SetFloat(DisVariationP, 0.5f);
        _props.SetVector(DisPullDirP, pullDir);
        _props.SetFloat(DisPullPinchP, pinch);
        var tween = DOTween.To(() => transition, v =>
        {
            transition = v;
            // Glow rises with the value and holds at full peakGlow from 1 to 2.
            var glow = peakGlow * Mathf.Clamp01(v);
            _props.SetVector(DisGlowP, glow);

            // t follows (v/2)^0.7, which front-loads the change: at v = 1, t ≈ 0.62.
            var t = Mathf.Clamp01(Mathf.InverseLerp(0, 2, v));
            t = Mathf.Pow(t, 0.7f);
            var resetT = Mathf.InverseLerp(1.5f, 2f, transition);
            // Fragments shrink toward fragmentSize through t, and resetT then removes the last
            // fragmentSize between 1.5 and 2, so scale ends at 0: at v = 1 it is 1 − 0.62·0.75 ≈
            // 0.54, and at v = 2 it is 1 − 0.75 − 0.25 = 0.
            _props.SetFloat(DisScaleP, 1 - t * (1 - fragmentSize) - resetT * fragmentSize);
            _props.SetFloat(DisDisplacementP, 0 + t * expansion);
            // pullT is 0 up to pullDelay and then reaches 1 at v = 2, and is raised to pullRamp:
            // with the defaults, v = 1.2 gives 0.5² = 0.25.
            var pullT = Mathf.Clamp01(Mathf.InverseLerp(pullDelay, 2f, v));
            _props.SetFloat(DisPullP, Mathf.Pow(pullT, pullRamp));
            _planetRenderer.SetPropertyBlock(_props);
        }, 2, totalTime).SetEase(Ease.OutQuad);
        DOTween.To(() => slurpT, v =>
        {
            slurpT = v;
            // o is a triangle over 0–2 that is 0 at both ends and 1 at 1.2, so star strength peaks
            // at starify; for example, it is 2 at both 0.6 and 1.6.
            var o = Mathf.Min(Mathf.InverseLerp(0, 1.2f, slurpT), Mathf.InverseLerp(2f, 1.2f, slurpT));
            _vfxProps.SetFloat(StarStrengthP, o * starify);
            _vfxProps.SetFloat(TurnStrengthP, 0);
            _vfxRenderer.SetPropertyBlock(_vfxProps);
        }, 2, totalTime).SetEase(Ease.InCubic);
        // Only the globe tween is returned; the quad tween has the same length but its own easing,
        // and nothing keeps a handle to it.
        return tween;
    }
}
