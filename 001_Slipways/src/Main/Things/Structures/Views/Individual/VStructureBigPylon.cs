/*
 * Spins the big pylon's rotator and colours its glow rings according to whether the structure's
 * Level is at least 1. OnMount sets a random starting angle and applies the current glow at once,
 * then listens for model changes. UpdateView tweens the glow colour when the active state flips.
 * Update spins the rotator only while the latched state is active.
 */
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureBigPylon : View<Structure>
{
    static readonly int EmissionP = Shader.PropertyToID("_EmissionColor");

    public float spinSpeed = 15;
    public Transform rotator;
    public MeshRenderer[] glowRingRenderers;
    [ColorUsage(false, true)] public Color activeGlowColor;
    [ColorUsage(false, true)] public Color inactiveGlowColor;

    Latch<bool> _active = false;

    float _rotation;
    MaterialPropertyBlock _props;

    protected override void OnMount()
    {
        // A random starting angle keeps neighbouring pylons from turning in step.
        _rotation = Randomness.Float(0f, 360f);
        rotator.localRotation = Quaternion.Euler(0f, _rotation, 0f);

        _props = new MaterialPropertyBlock();
        // The initial state is written straight into the latch, so the UpdateView call below finds
        // no change and starts no tween.
        _active = IsActive();
        var emission = _active.Value ? activeGlowColor : inactiveGlowColor;
        _props.SetVector(EmissionP, emission);

        foreach (var glowRenderer in glowRingRenderers)
            glowRenderer.SetPropertyBlock(_props);

        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
        UpdateView();
    }

    bool IsActive()
    {
        return Target.Level >= 1;
    }

    void UpdateView()
    {
        // WasNot is given the fresh IsActive() result. The colour is then chosen from
        // _active.Value and tweened on every glow renderer over .15 seconds.
        if (_active.WasNot(IsActive()))
        {
            var emission = _active.Value ? activeGlowColor : inactiveGlowColor;
            foreach (var glowRenderer in glowRingRenderers)
                Tweening.DoPropertyBlock(glowRenderer, _props, EmissionP, emission, .15f);
        }
    }

    void Update()
    {
        if (!_active.Value)
            return;

        // spinSpeed is in degrees per second about the local Y axis.
        _rotation += Time.deltaTime * spinSpeed;
        rotator.localRotation = Quaternion.Euler(0f, _rotation, 0f);
    }
}
