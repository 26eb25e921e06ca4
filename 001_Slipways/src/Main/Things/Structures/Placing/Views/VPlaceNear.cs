/*
 * Shows one disc per candidate node of a PlaceNear, sized to MaximumDistance, and gives the disc
 * of the node currently in range a highlight material. The discs are built once on initialize.
 * After that the view reacts to the model's change events, restoring the previous node's disc
 * before highlighting the new one.
 */
using System.Collections.Generic;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing.Views {
  [UsesPrefab("Chrome/VPlaceNear")]
  public class VPlaceNear : View<PlaceNear> {
    public Material discMaterial;

    public Material discMaterialHighlight;

    private Dictionary<INode, MeshRenderer> _rings;
    private Latch<INode> _highlighted;

    public VPlaceNear() {
      _rings = new Dictionary<INode, MeshRenderer>();
      _highlighted = new Latch<INode>(null);
    }

    protected override void OnInitialize() {
      GenerateDiscs();
      UpdateView();
      Target.ListenTo(Model.Events.AfterChanged, UpdateView);
    }

    private void GenerateDiscs() {
      var mesh = World.Only<CommonMeshes>().NormalizedFullRing;
      foreach (var node in Target.Nodes) {
        var gameObject = MeshGeneration.CreateGameObjectForRendering(mesh, discMaterial, transform);
        gameObject.transform.position = node.Position;
        // The shared mesh is a normalized ring, so this scale yields a disc whose radius equals
        // the maximum distance around the node.
        gameObject.transform.localScale = Vector3.one * Target.MaximumDistance;
        _rings[node] = gameObject.GetComponent<MeshRenderer>();
      }
      
    }

    private void UpdateView() {
      // Materials change only when the node in range changes. Either side may be null as the mouse
      // enters or leaves range, which is why both are checked.
      if (_highlighted.WasNot(Target.CurrentInRange)) {
        if (_highlighted.Previous != null) {
          _rings[_highlighted.Previous].sharedMaterial = discMaterial;
        }

        if (_highlighted.Value != null) {
          _rings[_highlighted.Value].sharedMaterial = discMaterialHighlight;
        }
      }
    }
  }
}
