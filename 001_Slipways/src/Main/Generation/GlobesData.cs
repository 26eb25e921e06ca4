/*
 * Generated data made of stacked globes, each with a material and size; the constructor starts
 * with one globe. Both spawn methods create one rendered object per globe under the target
 * transform. Each object is scaled to half the globe size and rotated -90 degrees about X. The
 * closeup path uses the zoomed mesh and lets the source engine substitute the material first.
 */
using System.Collections.Generic;
using Slipways.Main.Things.Planets;
using Slipways.Rendering.Meshes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Slipways.Main.Generation;

public class GlobesData : IGeneratedData
{
	public IPlanetGenerationEngine SourceEngine {
    get; set;
  }
	
	public IReadOnlyList<GeneratedGlobe> Globes => _globes;
	
	private List<GeneratedGlobe> _globes = new();

	public GlobesData(IPlanetGenerationEngine sourceEngine, GeneratedGlobe globe)
	{
		SourceEngine = sourceEngine;
		_globes.Add(globe);
	}
	
	/// <summary>
	/// Iterator: objects are created only as the result is enumerated, and again on each new
	/// enumeration.
	/// </summary>
	public IEnumerable<MeshRenderer> SpawnMapVisuals(DVGenerationSupport support, Transform targetTransform)
	{
		var mesh = support.mapGlobeMesh;
		foreach (var glob in Globes)
		{
			var gameObj = MeshGeneration.CreateGameObjectForRendering(mesh, glob.material, targetTransform, 0);
			// Half the globe size per axis; for example, size 2 gives a localScale of 1.
			gameObj.transform.localScale = glob.size * 0.5f * Vector3.one;
			gameObj.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			yield return gameObj.GetComponent<MeshRenderer>();
		}
	}

	public IEnumerable<MeshRenderer> SpawnCloseupVisuals(DVGenerationSupport support, Transform targetTransform)
	{
		var mesh = support.zoomedGlobeMesh;
		foreach (var glob in Globes)
		{
			var mat = glob.material;
			// The engine may return a different material for the zoomed view; the stored globe
			// material is left as it is.
			var zoomMat = SourceEngine.ApplyZoomedOverrides(mat);
			var gameObj = MeshGeneration.CreateGameObjectForRendering(mesh, zoomMat, targetTransform, 9);
			gameObj.transform.localScale = glob.size * 0.5f * Vector3.one;
			gameObj.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			yield return gameObj.GetComponent<MeshRenderer>();
		}
	}
}
