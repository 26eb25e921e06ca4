/*
 * Holds the meshes GlobesData spawns for map and closeup globes.
 */
using UnityEngine;

namespace Slipways.Main.Generation;

public class DVGenerationSupport : MonoBehaviour
{
	public Mesh mapGlobeMesh;
	public Mesh zoomedGlobeMesh;
}
