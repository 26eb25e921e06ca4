/*
 * Displays a hole model as a mesh that also serves as its UI collider, using the strip layout for
 * inverted models and the fan layout otherwise. Mounting binds the fog-of-war mask and builds the
 * mesh, and each Resized event from the model rebuilds the mesh and animates the change. The view
 * destroys each mesh it creates when that mesh is replaced and on discard.
 */
namespace Slipways.Main.Things.Holes;

using System.Collections.Generic;
using Meve.Async;
using DG.Tweening;
using General.UI.Tooltips;
using General.Animations;
using General.Localizations;
using GameCameras;
using Fogs;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Nodes;
using Nodes.Views;
using UnityEngine;

[UsesPrefab("Campaign/VGrowingHole")]
public class VGrowingHole : View<IHoleModel>, INodeView, IViewWithRadius, ITooltipped
{
    public const float TransitionTime = 0.15f;
    public static readonly int TransitionP = Shader.PropertyToID("_Transition");

    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    public MeshCollider uiCollider;

    private MaterialPropertyBlock _props;

    protected override void OnMount()
    {
        transform.position = Target.Position;
        _props = new MaterialPropertyBlock();
        BindFOWMask();
        // The same list is passed twice, so AnimateTransition sees identical references and skips
        // the animation on first display.
        RecreateMesh(Target.Points, Target.Points);

        Target.ListenTo<GrowingHole.SizeChange>(GrowingHole.Events.Resized, WhenResized, this);
    }

    protected override Pollable OnDiscard()
    {
        if (meshFilter.sharedMesh != null) Destroy(meshFilter.sharedMesh);
        return null;
    }

    private void BindFOWMask()
    {
        var mask = World.Only<FogOfWar>().Mask;
        // This writes to the shared material, so the mask applies to every renderer that uses that
        // material.
        var smat = meshRenderer.sharedMaterial;
        smat.SetTexture("_MaskTexture", mask);
        smat.SetFloat("_MaskScale", 238f);
    }

    private void WhenResized(GrowingHole.SizeChange change) => RecreateMesh(change.NewPoints, change.PreviousPoints);

    public Vector3 Center => Target.Position;
    public INode Node => Target;
    public float ObjectRadius => 2f;
    public float SlipwayRadius => 2f;

    public bool NeedsGates => false;

    private void RecreateMesh(IReadOnlyList<Vector2> points, IReadOnlyList<Vector2> previousPoints)
    {
        // Meshes created with new are not freed automatically, so the old mesh is destroyed before
        // it is replaced.
        if (meshFilter.sharedMesh != null) Destroy(meshFilter.sharedMesh);
        var mesh = new Mesh();
        mesh.name = "HoleMesh";
        if (Target.UseInvertedMeshesForViews)
        {
            HoleMeshes.GenerateDisplayMeshForInverted(mesh, points, previousPoints, new());
        }
        else
        {
            HoleMeshes.GenerateDisplayMesh(mesh, points, previousPoints, new());
        }

        meshFilter.sharedMesh = mesh;
        uiCollider.sharedMesh = mesh;

        AnimateTransition(points, previousPoints);
    }

    private void AnimateTransition(IReadOnlyList<Vector2> points, IReadOnlyList<Vector2> previousPoints)
    {
        // Kills any running transition tagged with this view before starting another. _Transition
        // is set to 1 and eased back to 0 over TransitionTime only when the two lists are
        // different objects.
        DOTween.Kill(this);
        if (!ReferenceEquals(points, previousPoints))
        {
            _props.SetFloat(TransitionP, 1.0f);
            meshRenderer.SetPropertyBlock(_props);
            meshRenderer.DoPropertyBlock(_props, TransitionP, 0, TransitionTime)
                .SetEase(Ease.InOutSine)
                .SetId(this);
        }
    }

    public UIResult Handle(UIEvent evt)
    {
        return UIResult.Ignored;
    }

    public Tooltip GenerateTooltip()
    {
        return NodeViews.NodeTooltip(this, Localization.LS("special.hole"), Localization.LS("special.hole.desc"));
    }
}
