/*
 * Moves a planet to a new 2D position along a curved path while it briefly breaks into glowing
 * fragments and spins faster. Setup takes the target, works out the straight offset and a sideways
 * bend, lights the glow sphere and records the base spin. StartAnimation runs two sequences side
 * by side: a 1.0 s break-apart-and-reassemble that also restores spin, and a 1.2 s movement
 * sequence, which is the one returned.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using UnityEngine;
using Tweener = DG.Tweening.Tweener;

namespace Slipways.Main.Things.VFX;

public class VCPlanetAnimTranspose : ViewComponent
{
    static readonly int DisDisplacementP    = Shader.PropertyToID("_DisassemblyDisplacement");
    static readonly int DisScaleP           = Shader.PropertyToID("_DisassemblyScale");
    static readonly int DisVariationP       = Shader.PropertyToID("_DisassemblyVariation");
    static readonly int DisGlowP            = Shader.PropertyToID("_Glow");

    static readonly int GlowSphereColorP = Shader.PropertyToID("_Tint");
    static readonly int GlowSphereSizeP  = Shader.PropertyToID("_SizeFactor");

    /// <summary>
    /// Size of the sideways bend as a fraction of the travel distance.
    /// </summary>
    public float curveAmount = 0.2f;

    [Header("Inner glow sphere")]
    public Color  glowColor = Color.white;
    public float  glowSize  = 0.6f;

    [Header("Spin")]
    public float spinSpeedUp = 4;

    [Header("Displacement properties (peak values)")]
    public float    fragmentScale = 0.25f;
    public float    displacement = -0.5f;
    public float    variation = 0.5f;
    public Vector4  fragmentGlow = new(1, 1, 1);

    HVAnimatedPlanet _view;
    Vector2 _startPosition;
    Vector2 _targetOffset;
    Vector2 _curveBend;

    MeshRenderer          _planetRenderer;
    MaterialPropertyBlock _props;

    float _baseSpin;

    float _t;
    float _dis;

    public void Setup(HVAnimatedPlanet view, Vector2 targetPosition)
    {
        _view = view;
        _planetRenderer = _view.Globe.GetComponent<MeshRenderer>();
        SetupGlow(_view.Glow);
        // The position is held as a Vector2, so z is dropped here and written back as 0 when the
        // planet moves.
        _startPosition = transform.position;
        _targetOffset = targetPosition - _startPosition;
        // The offset rotated 90° clockwise: for offset (10, 0) and curveAmount 0.2, the bend is
        // (0, −2).
        _curveBend = new Vector2(_targetOffset.y, -_targetOffset.x) * curveAmount;
        _baseSpin = _view.SpinSpeed;

        _props = new MaterialPropertyBlock();
    }

    void SetupGlow(Transform glow)
    {
        var mat = glow.GetComponent<MeshRenderer>().material;
        mat.SetColor(GlowSphereColorP, glowColor);
        mat.SetFloat(GlowSphereSizeP,  glowSize);
    }

    public Tween StartAnimation()
    {
        // Goes 0→1 in 0.5 s, holds for 0.1 s, and returns to 0 in 0.4 s, so the planet is whole
        // again at 1.0 s; the move runs from 0.2 s to 1.0 s.
        var disassemble = DOTween.To(() => _dis, ApplyDisassembly, 1, 0.5f).SetEase(Ease.InOutSine);
        var reassemble = DOTween.To(() => _dis, ApplyDisassembly, 0, 0.4f).SetEase(Ease.InOutSine);
        DOTween.Sequence()
            .Append(disassemble)
            .AppendInterval(0.1f)
            .Append(reassemble);

        var move = DOTween.To(() => _t, ApplyTransition, 1, 0.8f).SetEase(Ease.InOutCubic);
        var sequence = DOTween.Sequence()
            .AppendInterval(0.2f)
            .Append(move)
            .AppendInterval(0.2f);

        return sequence;
    }

    void ApplyDisassembly(float dis)
    {
        _dis = dis;

        // Each value is at its intact setting when dis is 0 and at its peak setting when dis is 1.
        _props.SetFloat(DisScaleP,              Mathf.Lerp(1f, fragmentScale, dis));
        _props.SetFloat(DisDisplacementP,       displacement * dis);
        _props.SetFloat(DisVariationP,          variation * dis);
        _props.SetVector(DisGlowP,              fragmentGlow * dis);
        _planetRenderer.SetPropertyBlock(_props);
        // Spin scales with disassembly, up to 5× the base with spinSpeedUp 4, and returns to the
        // base exactly when dis is back to 0.
        _view.SpinSpeed = _baseSpin * (1 + dis * spinSpeedUp);
    }

    void ApplyTransition(float transition)
    {
        _t = transition;

        // The bend weight is √(1 − 2|0.5 − t|): 0 at both ends, 1 at t = 0.5 and about 0.71 at t =
        // 0.25, so the path starts at the start point and ends exactly on the target; with the
        // example above, at t = 0.5 the planet sits at start + (5, −2).
        var curve = Mathf.Pow(1 - Mathf.Abs(0.5f - _t) * 2, 0.5f);
        var lin = _targetOffset * _t;
        var curved = curve * _curveBend;
        var newPos = _startPosition + lin + curved;
        transform.position = newPos;
    }
}
