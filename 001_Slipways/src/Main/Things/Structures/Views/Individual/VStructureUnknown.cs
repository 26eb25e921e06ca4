/*
 * Sizes a placeholder structure view from the kind's obstruction radius. The object and slipway
 * radii become 85% of it, and the cube's scale is multiplied by 1.1 times it.
 */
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
using Slipways.General.Modding.API;

namespace Slipways.Main.Things.Structures.Views.Individual {
  public class VStructureUnknown : View<Structure>, IAdaptableStructureVisuals {
	public SWStructureVisual visuals;
	public Transform cube;
	private bool _initialized;

	public void AdaptVisuals(World world, StructureKind kind, IModel onBehalfOf) {
	  // The cube's scale is multiplied, not set, so the guard keeps repeated calls from
	  // compounding it. With radius 2, a second call would take 2.2 to 4.84.
	  if (_initialized) {
		return;
	  }
	  visuals.objectRadius = kind.ObstructionRadius * 0.85f;
	  visuals.slipwayRadius = kind.ObstructionRadius * 0.85f;
	  cube.localScale *= kind.ObstructionRadius * 1.1f;
	  _initialized = true;
	}
  }

}
