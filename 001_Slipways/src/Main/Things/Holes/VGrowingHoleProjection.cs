/*
 * Draws a growing hole's projected outline as a dashed band and plays its looping ambient sound.
 * Mounting builds the band from the model's projected points, places the sound source at the
 * centroid when the hole has points, and waits for the audio service to be ready before starting
 * the loop. Each resize rebuilds the band, animates the transition and dash length, moves the
 * sound source, and plays a growth cue when the hole grew. Every frame, the ambient volume follows
 * the source's distance from the screen centre, the camera zoom and a half-second fade-in.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Async;
using Meve.BuiltinServices;
using DG.Tweening;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Things.GameCameras;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Holes;

[UsesPrefab("Campaign/VGrowingHoleProjection")]
public class VGrowingHoleProjection : View<GrowingHole>
{
    public static readonly int TransitionP = Shader.PropertyToID("_Transition");
    public static readonly int DashLengthP = Shader.PropertyToID("_DashLength");

    private static readonly Vector2 VHalves = new(0.5f, 0.5f);

    public float baseDashLength = 0.6f;
    public float projectionLineWidth = 0.3f;

    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    public Transform soundSource;

    private MaterialPropertyBlock _props;
    private PlayingSound _sound;
    private float _roughSize;
    private float _fadeIn;

    protected override void OnMount()
    {
        transform.position = Target.Position;
        _props = new MaterialPropertyBlock();
        RecreateMesh(Target.ProjectedPoints, Target.ProjectedPoints);
        if (Target.Points.Count > 0) RecalculateSoundParameters(Target.Points);

        Target.ListenTo<GrowingHole.SizeChange>(GrowingHole.Events.Resized, WhenResized, this);
        G.Audio.ListenTo(AudioService.Events.AfterReady, StartSound, this);
    }

    protected override Pollable OnDiscard()
    {
        if (meshFilter.sharedMesh != null) Destroy(meshFilter.sharedMesh);
        return null;
    }

    private void WhenResized(GrowingHole.SizeChange change)
    {
        RecreateMesh(change.NewProjection, change.PreviousProjection);
        AnimateTransition(change);
        RecalculateSoundParameters(change.NewPoints);

        if (change.IsGrowing) MakeGrowthSound();
    }

    private Tween AnimateTransition(
        GrowingHole.SizeChange change
    )
    {
        var pts = change.NewProjection;

        float length = 0;
        // The dash length is expressed as a fraction of the band's total length, matching its UV
        // y, which runs from 0 to 1; a 12-unit line with baseDashLength 0.6 gives 0.05.
        for (var i = 0; i < pts.Count - 1; i++) length += (pts[i + 1] - pts[i]).magnitude;
        // scale the desired length by the amount
        var to = baseDashLength / length;

        // With no previous projection, the values are set at once without a tween.
        if (change.PreviousProjection == null)
        {
            _props.SetFloat(DashLengthP, to);
            _props.SetFloat(TransitionP, 0.0f);
            meshRenderer.SetPropertyBlock(_props);
            return null;
        }

        DOTween.Kill(this);

        _props.SetFloat(TransitionP, 1.0f);
        meshRenderer.SetPropertyBlock(_props);
        return meshRenderer.DoPropertyBlock(_props, new Dictionary<int, float>
            {
                { TransitionP, 0 },
                { DashLengthP, to }
            }, VGrowingHole.TransitionTime)
            .SetEase(Ease.InOutSine)
            .SetId(this);
    }

    private void Update()
    {
        UpdateSound();
    }

    private void RecalculateSoundParameters(IReadOnlyList<Vector2> newPoints)
    {
        soundSource.localPosition = newPoints.Centroid();
        _roughSize = newPoints.Average(p => p.magnitude);
    }

    private void UpdateSound()
    {
        if (_sound == null) return;
        Vector2 sPos = Services.Get<CameraService>().Camera.WorldToScreenPoint(soundSource.position);
        sPos.x /= Screen.width;
        sPos.y /= Screen.height;
        // sPos is now the source's screen position relative to the centre, in screen fractions
        // from -0.5 to 0.5.
        sPos -= VHalves;

        // The sound is louder near the screen centre and falls off faster for smaller holes: a
        // distance of 0.25 with _roughSize 3 gives 1 - 0.5 = 0.5. Inverted holes reverse this and
        // get louder away from the centre.
        var falloff = 1f - Mathf.Clamp01((sPos.magnitude * 6f / _roughSize));

        if (Target.IsInverted)
        {
            falloff = Mathf.Clamp01(sPos.magnitude * 18f / _roughSize);
        }

        // This factor is 1 at zoom 1 or below, 0 at zoom 2.25 or above, and 0.5 at zoom 1.625.
        float desiredFadeIn = Mathf.InverseLerp(2.25f, 1f, World.Only<GameCamera>().EffectiveZoom);
        falloff *= desiredFadeIn;
        falloff *= _fadeIn;

        _sound.SetFade(falloff);
    }

    private void StartSound()
    {
        _sound = SoundCue.RiftAmbience.Trigger()
            .Loop()
            .EmitFrom(Target.IsInverted ? null : soundSource)
            .DieWith(this)
            .Play();
        _sound.SetFade(0);
        _fadeIn = 0;
        // Fade the thing in
        DOTween.To(() => _fadeIn, v => _fadeIn = v, 1f, 0.5f);
    }

    private void MakeGrowthSound()
    {
        // The growth cue plays at the ambient loop's current fade, so it matches the ambience's
        // present loudness.
        var cts = _sound.Fade;
        SoundCue.RiftGrow.Trigger()
            .EmitFrom(soundSource)
            .Volume(cts)
            .Play();
    }

    private void RecreateMesh(IReadOnlyList<Vector2> points, IReadOnlyList<Vector2> prevPoints)
    {
        if (meshFilter.sharedMesh != null) Destroy(meshFilter.sharedMesh);
        // The old mesh is destroyed first, so a null projection leaves the view without a newly
        // built mesh.
        if (points is null) return;
        if (prevPoints is null) prevPoints = points;
        var mesh = new Mesh();
        mesh.name = "HoleMesh";
        HoleMeshes.GenerateProjectionMesh(mesh, points, prevPoints, new()
        {
            projectionLineWidth = projectionLineWidth,
        });

        meshFilter.sharedMesh = mesh;
    }
}
