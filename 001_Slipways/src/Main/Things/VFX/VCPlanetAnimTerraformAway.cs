/*
 * Plays a planet being terraformed away: a cut value sweeps down across the globe while its
 * fragments shrink, spread a little and glow. Setup caches the globe renderer, blanks the glow
 * sphere, and switches the globe's material to alpha-blended transparent rendering. StartAnimation
 * only tweens four private fields, and Update copies them into the property block every frame. The
 * returned tween is the cut sweep, which finishes last.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using UnityEngine;
using Tweener = DG.Tweening.Tweener;

namespace Slipways.Main.Things.VFX;

public class VCPlanetAnimTerraformAway : ViewComponent
{
    static readonly int GlowSphereColorP = Shader.PropertyToID("_Tint");
    static readonly int GlowSphereSizeP  = Shader.PropertyToID("_SizeFactor");

    static readonly int VCutMinP = Shader.PropertyToID("_VCutMin");
    static readonly int VCutMaxP = Shader.PropertyToID("_VCutMax");

    static readonly int DisGlowP            = Shader.PropertyToID("_Glow");
    static readonly int DisDisplacementP    = Shader.PropertyToID("_DisassemblyDisplacement");
    static readonly int DisScaleP           = Shader.PropertyToID("_DisassemblyScale");
    static readonly int DisVariationP       = Shader.PropertyToID("_DisassemblyVariation");
    static readonly int DisRotationP        = Shader.PropertyToID("_DisassemblyRotation");

    public Vector4 peakGlow = new(1.1f, 0.7f, 1.3f);

    public float totalTime  = 0.75f;

    HVAnimatedPlanet      _view;
    MeshRenderer          _planetRenderer;
    MaterialPropertyBlock _props;

    /// <summary>
    /// Written by the tweens and read each frame by Update, which is the only place these values
    /// reach the renderer.
    /// </summary>
    float _vCut;
    float _disScale;
    float _disDisplacement;
    float _glow;

    public void Setup(HVAnimatedPlanet view)
    {
        _view = view;

        _planetRenderer = _view.Globe.GetComponent<MeshRenderer>();
        _props = new MaterialPropertyBlock();
        SetupGlow(_view.Glow);
        HackMaterial(_planetRenderer.sharedMaterial);
    }

    void HackMaterial(Material planetMaterial)
    {
        // Transparent + 10 places the globe after the default transparent queue.
        var queue = (int) UnityEngine.Rendering.RenderQueue.Transparent + 10;
        // Standard alpha blending: the source is weighted by its alpha and the destination by one
        // minus it, with premultiplied alpha turned off.
        planetMaterial.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
        planetMaterial.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        planetMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        planetMaterial.SetOverrideTag("RenderType", "Transparent");
        // No depth writes, so the fading globe does not block what is drawn after it; the depth
        // test still applies.
        planetMaterial.SetInt("_ZWrite", 0);
        planetMaterial.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.LessEqual);
        planetMaterial.renderQueue = queue;

        // Disabling the shadow caster pass means the globe casts no shadow while it is cut away.
        planetMaterial.SetShaderPassEnabled("ShadowCaster", false);
    }

    void SetupGlow(Transform glow)
    {
        var mat = glow.GetComponent<MeshRenderer>().material;
        mat.SetColor(GlowSphereColorP, Color.black);
        mat.SetFloat(GlowSphereSizeP,  0);
    }

    void Update()
    {
        // Skips frames until Setup has cached the renderer.
        if (_planetRenderer == null) return;

        _props.SetFloat(VCutMaxP,               _vCut);
        _props.SetFloat(DisScaleP,              _disScale);
        _props.SetFloat(DisDisplacementP,       _disDisplacement);
        _props.SetVector(DisGlowP,              _glow * peakGlow);
        _planetRenderer.SetPropertyBlock(_props);
    }

    public Tween StartAnimation()
    {
        SoundCue.ActionTerraform.Play();
        _disScale = 1f;
        _disDisplacement = 0f;
        _vCut = 1.01f;

        // The cut goes from 1.01 to −0.11, slightly past both ends of 0–1, after a delay of 5% of
        // totalTime; with 0.75 it runs from about 0.04 s to 0.79 s and ends last.
        var tween = DOTween.To(() => _vCut, v => _vCut = v, -0.11f, totalTime).SetEase(Ease.InSine).SetDelay(totalTime * 0.05f);
        // Displacement reaches 0.3 within the first 30% and glow peaks within the first 40%, while
        // scale falls to 0 over the whole totalTime.
        DOTween.To(() => _disDisplacement, v => _disDisplacement = v, 0.3f, totalTime * 0.3f).SetEase(Ease.OutCubic);
        DOTween.To(() => _disScale, v => _disScale = v, 0f, totalTime).SetEase(Ease.InCubic);
        DOTween.To(() => _glow, v => _glow = v, 1f, totalTime * 0.4f).SetEase(Ease.InCubic);
        return tween;
    }
}
