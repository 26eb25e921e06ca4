/*
 * Pulses the food processor cylinder's emission while the structure has at least one import.
 * UpdateView tweens a brightness value between 0 and 1 on each model change. Update then writes
 * emission, edge glow and a scrolling texture offset into a property block every frame.
 */
using DG.Tweening;
using Meve.Randomizing;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureFoodProcessor : View<Structure>
{
    static readonly int EmissionP = Shader.PropertyToID("_EmissionColor");
    static readonly int EmissionST = Shader.PropertyToID("_BaseMap_ST");
    static readonly int EdgeGlowStrength = Shader.PropertyToID("_EdgeGlowStrength");

    public Vector4 emission = new (1.2f, 1.2f, 1.2f, 1);
    public MeshRenderer cylinder;
    public float waveTime = 3;
    public float waveAmplitude = 0.1f;

    bool _active;

    MaterialPropertyBlock _props;
    float _brightness;

    protected override void OnMount()
    {
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
        // The block is created before UpdateView runs. Update relies on it being non-null to start
        // drawing.
        _props = new MaterialPropertyBlock();
        UpdateView();
    }

    void UpdateView()
    {
        _active = Target.ImportCount > 0;
        DOTween.Kill(this);
        // Brightness rises over .4 seconds and falls over .15 seconds. Killing earlier tweens
        // first keeps two tweens from fighting over _brightness.
        DOTween.To(() => _brightness, v => _brightness = v, _active ? 1 : 0, _active ? .4f : .15f).SetEase(Ease.InCubic)
            .SetId<Tweener>(this);
    }

    void Update()
    {
        if (_props == null)
            return;
        _props.SetVector(EmissionP, _brightness * emission);
        // Edge glow runs opposite to brightness: 1 when off, and 1 - 1.5 = -0.5 at full
        // brightness.
        _props.SetFloat(EdgeGlowStrength, 1 - (_brightness * 1.5f));
        var scroll = Mathf.Sin(Time.time * waveTime) * waveAmplitude;
        // In a Unity _ST vector the w component is the vertical offset. With the defaults, the
        // texture slides up and down by up to 0.1 over a sine period of about 2.1 seconds.
        _props.SetVector(EmissionST, new Vector4(1,1,0, scroll));
        cylinder.SetPropertyBlock(_props);
    }
}
