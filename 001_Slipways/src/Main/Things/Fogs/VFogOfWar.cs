/*
 * Builds the fog-of-war visual: a copy of the fog material gets the target's mask texture and size
 * and is drawn on a 2000 by 2000 quad, made from a mesh borrowed under "FogOfWarQuad" for this
 * view.
 */
using MeshUtils = Slipways.Rendering.Meshes.MeshGeneration;
using UnityEngine;

namespace Slipways.Main.Things.Fogs
{
  public class VFogOfWar : Meve.Worlds.Views.View<Slipways.Main.Things.Fogs.FogOfWar>
  {
    public UnityEngine.Material fowMaterial;
    public UnityEngine.Material discoveryCircleMaterial;

    protected override void OnInitialize()
    {
      discoveryCircleMaterial = new(discoveryCircleMaterial);
      UnityEngine.Material material = new(fowMaterial);
      material.SetFloat("_MaskScale", base.Target.Size);
      material.SetTexture("_Mask", base.Target.Mask);
      UnityEngine.Mesh fowMesh = Slipways.Rendering.Meshes.MeshGeneration.GenerateXYQuad(Slipways.Rendering.Meshes.MeshGeneration.BorrowMesh("FogOfWarQuad", this), 2000f, 2000f);
      Slipways.Rendering.Meshes.MeshGeneration.CreateGameObjectForRendering(fowMesh, material, base.transform);
    }
  }
}
