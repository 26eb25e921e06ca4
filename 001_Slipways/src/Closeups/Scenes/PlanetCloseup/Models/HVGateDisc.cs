/*
 * Headless view that builds a ring mesh from inner to outer radius with the given material,
 * parented to its transform at the world origin and turned 90° about X.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.Closeups.Gates;
using Slipways.Main.Things.Nodes;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

public class HVGateDisc : HeadlessView
{
    public Material material;
    public float inner = 0;
    public float outer = 1;

    protected override void OnInitialize()
    {
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.Euler(90, 0, 0);

        // The mesh is borrowed under the name "Disc" with this view as owner.
        MeshGeneration.CreateGameObjectForRendering(
            MeshGeneration.GenerateRing(
                MeshGeneration.BorrowMesh("Disc", this),
                inner, outer, 0.02f),
                material, transform);
    }
}
