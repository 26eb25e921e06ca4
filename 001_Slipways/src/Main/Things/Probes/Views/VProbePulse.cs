/*
 * Draws the expanding scan pulse as one ring whose outer and inner edges chase the pulse's current
 * radius every frame. The inner edge starts far below the outer one and moves more slowly. As a
 * result the ring begins as a full disc, then thins and fades as the edges converge.
 */
namespace Slipways.Main.Things.Probes.Views;

using Slipways.General;
using Slipways.General.Audio;
using UnityEngine;
using Meve.Worlds.Views;
using Rendering.Meshes;

/// <summary>
/// The scan effect that expands when a probe is used for scanning.
/// </summary>
public class VProbePulse : View<ProbePulse>
{
    public Material ringMaterial;

    private PulseRing[] _rings;

    protected override void OnInitialize()
    {
        _rings = new[]
        {
            new PulseRing(this, 0f, 0.17f)
        };
        transform.localPosition = Target.Position;
        
        G.Audio.Play(SoundCue.ProbeScan);
    }

    private void Update()
    {
        UpdateRings();
    }

    private void UpdateRings()
    {
        foreach (var ring in _rings)
        {
            ring.UpdateRing(Target.CurrentRadius);
        }
    }

    /// <summary>
    /// A single ring element in the scanning animation.
    /// </summary>
    private class PulseRing
    {
        private float _offset;
        private float _lerp;
        
        private MeshRenderer _ring;
        private MaterialPropertyBlock _props;
        private float _outerScale;
        private float _innerScale;
        
        public PulseRing(VProbePulse owner, float offset, float lerp)
        {
            _offset = offset;
            _ring = CreateRing(owner);
            _props = new MaterialPropertyBlock();
            
            _outerScale = 0f - _offset;
            // The inner edge starts 5 units below the outer edge, which keeps it clamped at zero
            // early on.
            _innerScale = -5f - _offset;
            _lerp = lerp;
        }

        private MeshRenderer CreateRing(VProbePulse owner)
        {
            var ring = MeshGeneration.CreateGameObjectForRendering(
                MeshGeneration.GenerateRing(
                    MeshGeneration.BorrowMesh("PulseRing", owner),
                    1f, 1f,
                    0.1f / owner.Target.MaxRadius,
                    generateUV: true
                ), owner.ringMaterial, owner.transform);
            // Zero scale hides the ring until the first Update.
            ring.transform.localScale = Vector3.zero;
            return ring.GetComponent<MeshRenderer>();
        }
        
        public void UpdateRing(float targetRadius)
        {
            // Example with a target of 2: the outer edge moves from 0 to 0.34 and the inner edge
            // from −5 to about −4.11. The gap is still large, so fade stays at 1.
            _outerScale = Mathf.Lerp(_outerScale, targetRadius, _lerp);
            _innerScale = Mathf.Lerp(_innerScale, targetRadius, _lerp * 0.75f);
            
            var realOS = Mathf.Max(0f, _outerScale);
            var realIS = Mathf.Max(0f, _innerScale);
            // Fade drops below 1 once the two edges are within 0.5 units of each other.
            var fade = Mathf.Clamp01((_outerScale - _innerScale) * 2f);

            _ring.transform.localScale = realOS * Vector3.one;
            // The shader receives the inner edge as a fraction of the outer edge, or zero while
            // the inner edge is not yet positive.
            _props.SetFloat("_InnerScale", realIS > 0 ? realIS/realOS : realIS);
            _props.SetFloat("_Fade", fade);
            _ring.SetPropertyBlock(_props);
        }
    }
}
