using UnityEngine;

namespace Slipways.Main.Generation;

/// <summary>
/// This object represents a single independent globe, though it may be stacked
/// with other objects thanks to the <see cref="Generation.GlobesData"/>.
/// </summary>
public class GeneratedGlobe
{
	/// <summary>
	/// Shared when stacked with other globes in a GlobesData.
	/// </summary>
	public Material material;
	public float size;
}
