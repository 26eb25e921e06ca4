/*
 * Draws a wormhole node. On initialize it builds a distortion ring mesh as a child object, places
 * the view at the model's position, and repositions it again after every model change. As a node
 * view it reports fixed sizes and no gates, and it passes on all UI events.
 */
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Wormholes.Views;

public class VWormhole : View<Wormhole>, INodeView
{
    public Material distortionMaterial = null!;

    protected override void OnInitialize()
    {
        GenerateDistortionRing();

        UpdateView();

        // The listener is registered with this view as its owner, so the position follows every
        // later AfterChanged event.
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
    }

    private void GenerateDistortionRing()
    {
        // Builds a full-turn ring (2π radians) from radius 0 to 2 in 6 subdivisions, which makes
        // it a disc rather than a hollow band.
        var mesh = MeshGeneration.GenerateSubdividedRing(MeshGeneration.BorrowMesh("Distortion", this), 0f, 2f, 6, 0.05f, 1f, true, 0f, 6.2831855f);
        var distortionGo = MeshGeneration.CreateGameObjectForRendering(mesh, distortionMaterial, this.transform);
        // The small forward offset separates the distortion disc from geometry at the node's own
        // depth.
        distortionGo.transform.localPosition = Vector3.forward * 0.02f;
    }

    private void UpdateView()
    {
        transform.localPosition = Target.Position;
    }

    INode INodeView.Node => Target;

    /// <summary>
    /// The center sits 0.5 forward of the model's 2D position.
    /// </summary>
    public Vector3 Center => (Vector3)Target.Position + Vector3.forward * 0.5f;
    public float ObjectRadius => 1f;
    public float SlipwayRadius => 1f;
    public bool NeedsGates => false;

    public UIResult Handle(UIEvent evt) => UIResult.Ignored;
}
