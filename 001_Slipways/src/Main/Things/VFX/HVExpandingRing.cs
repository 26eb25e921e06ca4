/*
 * Draws a ring that spreads from its spawn point to targetRadius and then removes itself.
 * Settings.Spawn creates the view, and Setup resets the edge state, builds the mesh and starts a
 * DOTween sequence. Each update of that tween calls UpdateRing, which moves the outer and inner
 * edges toward the tweened radius at different rates. The gap between the two edges sets the
 * ring's visible width and its fade.
 */
using System;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.VFX;

[UsesPrefab("VFX/HVExpandingRing")]
public class HVExpandingRing : HeadlessView
{
    [Serializable]
    public class Settings
    {
        public Material? material;
        public float targetRadius = 1f;
        public float lerpSpeed = 0.17f;
        public float innerEdgeLag = 5f;
        public float innerEdgeSlowdown = 0.3f;
        public float duration = 4f;

        public HVExpandingRing Spawn(ViewSystem views, Vector3 position) =>
            views.SpawnHeadless<HVExpandingRing>()!.Setup(position, this);
    }

    private MeshRenderer? _ring;
    private MaterialPropertyBlock _props;
    private Settings _params;

    private float _currentRadius;
    private float _outerScale;
    private float _innerScale;

    public HVExpandingRing Setup(Vector3 position, Settings settings)
    {
        transform.localPosition = position;
        _props = new MaterialPropertyBlock();
        _params = settings;

        _outerScale = 0f;
        // The inner edge starts innerEdgeLag behind zero (-5 by default), so it stays clamped at
        // zero for a while and the ring is first drawn as a filled disc.
        _innerScale = -_params.innerEdgeLag;
        _currentRadius = 0.0f;
        _ring = CreateRing();

        Animate();
        return this;
    }

    private MeshRenderer CreateRing()
    {
        var mesh = MeshGeneration.GenerateRing(MeshGeneration.BorrowMesh("ExpandingRing", this),
            1f, 1f, 0.1f / _params.targetRadius, 1f, true);
        var go = MeshGeneration.CreateGameObjectForRendering(mesh, _params.material, transform);
        // Starts at zero scale so nothing shows before the first UpdateRing call.
        go.transform.localScale = Vector3.zero;
        return go.GetComponent<MeshRenderer>();
    }

    private void Animate()
    {
        // The radius tweens over duration (4s by default), holds for half that time, then the view
        // is discarded.
        DOTween.Sequence()
            .Append(DOTween.To(() => _currentRadius, UpdateRing, _params.targetRadius, _params.duration)
                .SetEase(Ease.OutCirc))
            .AppendInterval(_params.duration * 0.5f)
            .AppendCallback(() => Discard());
    }

    private void UpdateRing(float radius)
    {
        var lerpSpeed = _params.lerpSpeed;

        _currentRadius = radius;
        // Each tween update moves each edge a fixed fraction of its remaining gap. The inner edge
        // uses lerpSpeed × innerEdgeSlowdown (0.17 × 0.3 = 0.051), so it trails the outer edge.
        _outerScale = Mathf.Lerp(_outerScale, radius, lerpSpeed);
        _innerScale = Mathf.Lerp(_innerScale, radius, lerpSpeed * _params.innerEdgeSlowdown);

        var outerScale = Mathf.Max(0f, _outerScale);
        var innerScale = Mathf.Max(0f, _innerScale);
        // With outer 5 and inner 1, the fade is (4 × 0.5 − 1) = 1. A gap of 2 or less gives 0, so
        // the ring fades out as the inner edge catches up.
        var fade = Mathf.Clamp01((_outerScale - _innerScale) * 0.5f - 1f);

        _ring!.transform.localScale = outerScale * Vector3.one;

        // The shader receives the inner edge as a fraction of the outer scale. While the clamped
        // inner edge is zero, it receives 0.
        _props.SetFloat("_InnerScale", innerScale > 0f ? innerScale / outerScale : innerScale);
        _props.SetFloat("_Fade", fade);
        _ring.SetPropertyBlock(_props);
    }
}
