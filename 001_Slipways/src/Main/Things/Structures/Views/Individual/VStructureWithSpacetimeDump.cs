using UnityEngine;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Meve.Randomizing;
using Meve.Async;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Explosions;
using Slipways.General.UI;
using Slipways.Rendering.Holograms;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.General.Audio;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Main.Things.Structures.Views;
using TMPro;
using DG.Tweening;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Obstructions.Views;
using Slipways.Main.Things.Holes;
using Slipways.Rendering.Meshes;
using Slipways.General.Animations;

namespace Slipways.Main.Things.Structures.Views.Individual {
  /// <summary>
  /// Shows the dump region as a generated mesh that scales in, and for planned structures a range
  /// preview shown only where placement is valid.
  /// </summary>
  public class VStructureWithSpacetimeDump : View<Structure>, IAdaptableStructureVisuals {
	public Material dumpRegionMaterial;
	public Material rangePreviewMaterial;
	public string meshNamePrefix;
	private Transform _dumpRegionT;

	protected override void OnMount() {
	  // Meshes are cached by name in CommonMeshes, so all structures of one kind share one
	  // generated mesh.
	  var obj = MeshGeneration.CreateGameObjectForRendering(
		World.Only<CommonMeshes>().GrabOrGenerate(MeshName(Target.Kind), GenerateRealMesh), dumpRegionMaterial, transform);
	  _dumpRegionT = obj.transform;
	  // Starts at zero scale so AnimateIn grows it to full size.
	  _dumpRegionT.localScale = Vector3.zero;
	  AnimateIn();
	}

	public void AdaptVisuals(World world, StructureKind kind, IModel onBehalfOf) {
	  // Only planned structures get the preview; for other models this does nothing.
	  if (onBehalfOf is PlannedStructure ps) {
		var mesh = world.Only<CommonMeshes>().GrabOrGenerate(MeshName(kind, true), () => GenerateOutlineMesh(ps));
		var rangeGob = MeshGeneration.CreateGameObjectForRendering(mesh, rangePreviewMaterial, transform);
		rangeGob.AddComponent<DVHologramBehavior>().behavior = DVHologramBehavior.HologramBehavior.UseOriginalMaterial;
		// Visibility follows each move, so the preview shows only while the planned spot is valid;
		// it stays hidden until the first move.
		ps.ListenTo<IPositionedModel>(Positioned.Events.Moved, () => rangeGob.SetActive(ps.OperationValid()), ps);
		rangeGob.SetActive(false);
	  }
	}

	/// <summary>
	/// Region and preview meshes get separate cache names so neither overwrites the other.
	/// </summary>
	private string MeshName(StructureKind kind, bool preview = false) =>
	  $"{meshNamePrefix}_{kind.ID}{(preview ? "_preview" : "_region")}";

	private Mesh GenerateOutlineMesh(PlannedStructure ps) {
	  var mesh = new Mesh();
	  // The cast throws unless the obstruction is a TransientPolygonObstruction.
	  var obst = (TransientPolygonObstruction)ps.Element<IObstruction>();
	  MeshGeneration.GenerateFanMeshWithEdgeInset(mesh, obst.Vertices, edgeInset: 0.4f);
	  return mesh;
	}

	private Mesh GenerateRealMesh() {
	  var mesh = new Mesh();
	  var obst = (TransientPolygonObstruction)Target.Element<IObstruction>();
	  // The same vertices are passed for both outlines.
	  HoleMeshes.GenerateDisplayMesh(mesh, obst.Vertices, obst.Vertices, new HoleMeshes.Settings());
	  return mesh;
	}

	private void AnimateIn() {
	  Tweening.DoScale(_dumpRegionT, 1f, 0.35f);
	}
  }

}
