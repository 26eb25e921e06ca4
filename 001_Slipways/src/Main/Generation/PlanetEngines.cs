using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.Main.Generation
{
	public static class PlanetEngines
	{
		public static readonly Regex RMaterialTag = new Regex("<(\\w+)>");

		private static readonly string[] FloatParameters =
		{
			"_GeometryBumpiness", "_MountainBump", "_EmbossStrength", "_EmbossRange",
			"_TerrainBoundaries", "_BoundaryWidth", "_BoundaryLight", "_TerrainBlendSharpening",
			"_FakeOcclusionStrength", "_TerrainNormalsStrength",
			"_WaveDensity", "_WaterWaveStrength", "_WaterWaveSpeed", "_WaveDistortSpeed",
			"_FoamIntensity", "_FoamDistance", "_FoamWidth",
			"_AtmosphereStrength", "_AtmosphereRamp", "_DisassemblyScale",
		};

		public static void CommonFixup(Material original, Material copy, IPlanetGenerationEngine engine)
		{
			// Fix terrain blending.
			// We rely significantly on the material names to pass this information.
			var materialTag = MaterialTag(original);
			if (materialTag == null)
			{
				engine.Configuration.terrains?.ConfigurePlanetMaterial(copy);
			}
		}

		public static Material ApplyZoomedOverrides(Material original, IPlanetGenerationEngine engine)
		{
			var config = engine.Configuration;
			// Always a new material, so the original is never modified even when no zoomed version
			// exists.
			var copy = new Material(original);
			var zoomed = config.ZoomedVersion(original);
			if (zoomed != null)
			{
				// Copy individual cap properties.
				foreach (var prop in FloatParameters)
				{
					copy.SetFloat(prop, zoomed.GetFloat(prop));
				}
			}

			engine.FixupMaterialAfterCopy(original, copy);
			return copy;
		}

		public static Material TagMaterial(Material m, string tag)
		{
			// A second tag would leave two bracket groups, and MaterialTag reads only the first,
			// so retagging is refused.
			if (MaterialTag(m) != null)
			{
				throw new InvalidOperationException($"Cannot tag that material, already tagged: '{MaterialTag(m)}'.");
			}

			m.name += $"<{tag}>";
			return m;
		}

		/// <summary>
		/// Check if this material was tagged. If so, it will have a tag in angle brackets somewhere in its name, e.g. "whatever<tag>".
		/// </summary>
		public static string MaterialTag(Material material)
		{
			var match = RMaterialTag.Match(material.name);
			if (match.Success)
			{
				return match.Groups[1].Value;
			}

			return null;
		}
	}
}
