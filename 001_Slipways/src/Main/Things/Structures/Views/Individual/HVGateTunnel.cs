using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using static Slipways.General.G;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

[UsesPrefab("Campaign/HVGateTunnel")]
public class HVGateTunnel : HeadlessView
{
    private static readonly int TransitionP = Shader.PropertyToID("_Transition");
    private static readonly int FadeInP = Shader.PropertyToID("_FadeIn");
    public Material tunnelMaterial;
    MeshRenderer _tunnelR;
    MaterialPropertyBlock _props;

    public static HVGateTunnel Spawn(View owner)
    {
        var hv = owner.ViewSystem.SpawnHeadless<HVGateTunnel>(owner.transform);
        // The tunnel is discarded together with its owner view, so it never outlives the building
        // it was spawned for.
        owner.ListenTo(View.Events.AfterViewDiscarded, () => hv.Discard(false), hv);
        hv.Setup();
        return hv;
    }

    void Setup()
    {
        var tunnelMeshObject = MeshGeneration
            .CreateGameObjectForRendering(
                MeshGeneration.GenerateSubdividedRing(MeshGeneration.BorrowMesh("Tunnel", this),
                    0,
                    Constants.Float("sil.gate.radius") - .05f,
                    10,
                    .2f,
                    1,
                    true,
                    0,
                    Mathf.PI * 2),
                tunnelMaterial,
                transform);
        _tunnelR = tunnelMeshObject.GetComponent<MeshRenderer>();
        _props = new MaterialPropertyBlock();
        // Starts fully faded out and fully in transition so the first rendered frame shows nothing
        // before AnimateIn runs.
        _props.SetFloat(FadeInP, 0);
        _props.SetFloat(TransitionP, 1);
        _tunnelR.SetPropertyBlock(_props);
        AnimateIn();
    }

    void AnimateIn()
    {
        // Fade-in is short (0.1s) while the transition sweep takes 1.4s, so the tunnel becomes
        // visible almost at once and then resolves. Both tweens carry this view as id so they can
        // be killed together.
        DOTween.To(() => _props.GetFloat(FadeInP), v => _props.SetFloat(FadeInP, v), 1, .1f).SetEase(Ease.OutCirc)
            .SetId<Tweener>(this);
        Tweening
            .DoPropertyBlock(_tunnelR, _props, TransitionP, 0, 1.4f)
            .SetEase(Ease.InOutCubic)
            .SetId<Tweener>(this);
    }
}
