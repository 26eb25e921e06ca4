/*
 * Renders a cloud of randomly placed points as a single mesh and fades it while the camera moves.
 * Setup copies the material, applies the settings, builds the mesh once and caches the camera's
 * view-projection matrix. Each LateUpdate compares the current matrix with the cached one, passes
 * the previous matrix and an alpha factor to the renderer through a property block, then stores
 * the new matrix for the next frame.
 */
using System.Collections.Generic;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Stardusts {
  public class HVStardust : HeadlessView {
    /// <summary>
    /// Each of a point's eight vertices takes the colour at its own index, so every vertex gets a
    /// distinct red, green and blue combination.
    /// </summary>
    private static readonly Color[] VtxColors = {
      new Color(0, 0, 0),
      new Color(1, 0, 0),
      new Color(0, 1, 0),
      new Color(1, 1, 0),
      new Color(0, 0, 1),
      new Color(1, 0, 1),
      new Color(0, 1, 1),
      new Color(1, 1, 1),
    };

    /// <summary>
    /// Six triangles over one point's eight vertices, laid out as a strip: the pairs 0-1, 2-3, 4-5
    /// and 6-7 are rungs, and each two neighbouring rungs form a quad.
    /// </summary>
    private static readonly int[] Tris = {
      0, 2, 1,
      1, 2, 3,
      2, 4, 3,
      3, 4, 5,
      4, 6, 5,
      5, 6, 7
    };
    
    public Material pointMaterial;
    public Bounds filledVolume = new Bounds(Vector3.zero, Vector3.one * 10);

    public int pointCount = 500;
    public float alphaCorrection = 1.5f;

    private Settings _settings;
    private MeshRenderer _pointsRenderer;
    private MaterialPropertyBlock _props;
    private Camera _camera;
    private Matrix4x4 _prevVPMatrix;

    public class Settings {
      public int? pointCount = null;
      public float thickness = 0.02f;
      public float alphaCorrection = 1.75f;
    }

    public static HVStardust Spawn(ViewSystem views, Settings settings) {
      var stardust = views.SpawnHeadless<HVStardust>();
      stardust.Setup(settings);
      return stardust;
    }

    public void Setup(Settings settings) {
      _settings = settings;
      // Works on a copy, so setting the thickness does not change the material shared by other
      // users.
      pointMaterial = new Material(pointMaterial);
      pointMaterial.SetFloat("_Thickness", _settings.thickness);
      // A null count keeps the serialized value, for example the default 500.
      pointCount = _settings.pointCount ?? pointCount;
      alphaCorrection = _settings.alphaCorrection;
      _pointsRenderer = GeneratePoints();
      _props = new MaterialPropertyBlock();
      _camera = Services.Get<CameraService>().Camera;
      _prevVPMatrix = GetVPMatrix(_camera);
    }

    private MeshRenderer GeneratePoints() {
      var mesh = MeshGeneration.BorrowMesh("Stardust", this);

      var pos = new List<Vector3>();
      var uvs = new List<Vector2>();
      var colors = new List<Color>();
      var indices = new List<int>();
      for (var i = 0; i < pointCount; i++) {
        var v = Randomness.PointIn(filledVolume);
        PushPoint(pos, colors, uvs, indices, v);
      }

      mesh.SetVertices(pos);
      mesh.SetUVs(0, uvs);
      mesh.SetColors(colors);
      mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);

      return MeshGeneration.CreateGameObjectForRendering(mesh, pointMaterial, transform, gameObject.layer)
        .GetComponent<MeshRenderer>();
    }

    private void PushPoint(List<Vector3> pos, List<Color> colors, List<Vector2> uvs, List<int> indices, Vector3 center) {
      var width = 1 / 3f;
      var z = 0f;
      var startIndex = pos.Count;
      var i = 0;
      // Each pass adds two vertices with u 0 and 1 at the current v, and v steps by a third,
      // giving rows at 0, 1/3, 2/3 and 1. All eight positions equal the centre, so the mesh itself
      // has no extent.
      while (i < 8) {
        pos.Add(center);
        colors.Add(VtxColors[i++]);
        uvs.Add(new Vector2(0f, z));

        pos.Add(center);
        colors.Add(VtxColors[i++]);
        uvs.Add(new Vector2(1f, z));

        z += width;
      }

      foreach (var tri in Tris) {
        // The offset makes each point's triangles use its own vertices; the second point, for
        // example, starts at index 8.
        indices.Add(startIndex + tri);
      }
    }

    private void LateUpdate() {
      var vpMatrix = GetVPMatrix(_camera);
      // Distance between where the world origin lands in clip space this frame and last frame,
      // which is 0 for a still camera.
      var motion = (vpMatrix * new Vector4(0, 0, 0, 1f) - _prevVPMatrix * new Vector4(0, 0, 0, 1f)).magnitude;
      // Motion 0 gives a factor of 1. Motion 2 with a correction of 1.5 gives 1 / (1 + 3) = 0.25.
      var alphaFactor = 1 / (1f + motion * alphaCorrection);
      _props.SetMatrix("_PrevFrameVPMatrix", _prevVPMatrix);
      _props.SetFloat("_AlphaFactor", alphaFactor);
      _pointsRenderer.SetPropertyBlock(_props);
      _prevVPMatrix = vpMatrix;
    }
    
    private static Matrix4x4 GetVPMatrix(Camera camera) {
      return GL.GetGPUProjectionMatrix(camera.projectionMatrix, true) * camera.worldToCameraMatrix;
    }
  }
}
