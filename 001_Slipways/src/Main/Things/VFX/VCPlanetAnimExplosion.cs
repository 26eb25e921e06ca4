/*
 * Plays a planet exploding: the glow sphere flares and fades, and the globe first pulls in
 * slightly, then bursts apart, darkens and shrinks. Explosion effects, a camera shake and a tilted
 * expanding ring start at timed offsets alongside it. Setup caches the renderers, the property
 * blocks and the globe's base scale, and must run before StartAnimation. Most delays include
 * setupDelay, so the parts move together when it changes. The returned sequence discards the
 * parent view once the burst ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Things.GameCameras;
using UnityEngine;
using Tweener = DG.Tweening.Tweener;

namespace Slipways.Main.Things.VFX;

public class VCPlanetAnimExplosion : ViewComponent
{
    static readonly int AlphaFactorP      = Shader.PropertyToID("_AlphaFactor");
    static readonly int ThicknessP        = Shader.PropertyToID("_Thickness");
    static readonly int TintP             = Shader.PropertyToID("_Tint");
    static readonly int DisplacementP     = Shader.PropertyToID("_DisassemblyDisplacement");
    static readonly int ScaleP            = Shader.PropertyToID("_DisassemblyScale");
    static readonly int RotationP         = Shader.PropertyToID("_DisassemblyRotation");
    static readonly int VariationP         = Shader.PropertyToID("_DisassemblyVariation");

    /// <summary>
    /// The pose the globe eases into before bursting; it also supplies the start values for the
    /// burst and, for scale, the start of the shrink.
    /// </summary>
    static readonly Dictionary<int, float> PreExplode = new()
    {
        [DisplacementP] = -0.025f,
        [ScaleP] = 0.9f,
        [RotationP] = 0.2f
    };

    /// <summary>
    /// Has no scale entry; scale goes to 0 through the separate shrinkToZero step instead.
    /// </summary>
    static readonly Dictionary<int, float> Exploded = new()
    {
        [DisplacementP] = 0.8f,
        [RotationP] = 1.2f
    };

    public Color explosionGlow = Color.yellow;

    /// <summary>
    /// Added to the delays, and to some durations, in StartAnimation, so the explosion can start
    /// later while its parts stay aligned.
    /// </summary>
    public float setupDelay = 0.3f;

    public float shakeAmount = 0.1f;

    public HVExpandingRing.Settings  explosionRing = new();
    public HVExplosions.Settings     explosions    = new();

    HVAnimatedPlanet _view;
    MaterialPropertyBlock _props;
    MaterialPropertyBlock _glowProps;
    Transform _globe;
    MeshRenderer _planetRenderer;
    MeshRenderer _glowRenderer;
    float _baseSize;

    public void Setup(HVAnimatedPlanet view)
    {
        _view = view;
        _globe = view.Globe;
        _props = new MaterialPropertyBlock();
        _glowProps = new MaterialPropertyBlock();

        _planetRenderer = _globe.GetComponent<MeshRenderer>();
        _glowRenderer = view.Glow.GetComponent<MeshRenderer>();
        // Only x is read, so the globe is treated as uniformly scaled; the glow thickness is sized
        // from it, first 1.5× and then 1.7×.
        _baseSize = _globe.localScale.x;
    }

    public Tween StartAnimation()
    {
        //glow
        _glowProps.SetColor(TintP, explosionGlow);
        _glowProps.SetFloat(AlphaFactorP, 5);
        _glowProps.SetFloat(ThicknessP, _baseSize * 1.5f);
        _glowRenderer.SetPropertyBlock(_glowProps);
        _glowRenderer.DoPropertyBlock(_glowProps, ThicknessP, _baseSize * 1.7f, 0.65f + setupDelay)
            .SetEase(Ease.OutCirc)
            .DelayBy(0.2f);

        // The fade-in and fade-out run one after the other with a 0.2 s gap; the fade-in targets
        // the same alpha of 5 that was set above.
        var glowFadeIn = _glowRenderer.DoPropertyBlock(_glowProps, AlphaFactorP, 5f, 0.2f + setupDelay);
        var glowFadeOut = _glowRenderer.DoPropertyBlock(_glowProps, AlphaFactorP, 0f, 1.5f, 5).SetEase(Ease.InOutCubic);

        DOTween.Sequence()
            .Append(glowFadeIn)
            .AppendInterval(0.2f)
            .Append(glowFadeOut);

        //planet
        _props.SetFloat(DisplacementP, 0f);
        _props.SetFloat(ScaleP,        1f);
        _props.SetFloat(RotationP,     0f);
        _props.SetColor(TintP,        Color.white);
        _props.SetFloat(VariationP,    1.2f);

        var preExplode = _planetRenderer.DoPropertyBlock(_props, PreExplode, 0.25f).SetEase(Ease.InOutCubic);
        var explode = _planetRenderer.DoPropertyBlock(_props, Exploded, 2f, PreExplode).SetEase(Ease.OutCirc);

        // With setupDelay 0.3: the pull-in runs 0–0.25 s, the pause lasts until 0.75 s, and the
        // burst runs 0.75–2.75 s, after which the view is discarded; the shake and the darkening
        // tint also start at 0.45 + setupDelay = 0.75 s, matching the burst.
        var sequence = DOTween.Sequence()
            .Append(preExplode)
            .AppendInterval(0.2f + setupDelay)
            .Append(explode)
            .AppendCallback(() => ParentView.Discard());

        shrinkToZero();

        void shrinkToZero()
        {
            // Shrinks from the pre-explode scale of 0.9; with the defaults it starts at 1.05 s,
            // 0.3 s into the burst.
            _planetRenderer.DoPropertyBlock(_props, ScaleP, 0f, 1.7f, PreExplode[ScaleP]).SetEase(Ease.OutCubic).SetDelay(0.75f + setupDelay);
        }

        _planetRenderer.DoPropertyBlock(_props, TintP, Color.black, 0.4f).DelayBy(0.45f + setupDelay);

        // Spawned at once, unlike the ring and the shake, which wait in coroutines.
        explosions.Spawn(ParentView.ViewSystem, transform.position);

        StartCoroutine(DoShake(0.45f + setupDelay));
        // The ring appears 0.1 s before the shake and the burst.
        StartCoroutine(DoRings(0.35f + setupDelay));

        return sequence;
    }

    IEnumerator DoShake(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Looks up the camera through World.Only when it fires, not during Setup.
        World.Only<GameCamera>().Shake(shakeAmount);
    }

    IEnumerator DoRings(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The spawned ring gets a further 10° tilt about its own x axis, applied on top of its
        // spawn rotation.
        explosionRing.Spawn(ParentView.ViewSystem, transform.position).transform.rotation *= Quaternion.Euler(10, 0, 0);
    }
}
