/*
 * Minimal planet engine that paints one Perlin noise texture through the configured generation
 * material. It colors the result with the planet kind's first two colors and produces a single
 * globe of size 1. It ignores parameters, returns no blending data, and its zoomed override is a
 * plain material copy. Configure must run before Generate because both materials come from the
 * config it builds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Meve.Worlds.Services;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using Slipways.Rendering.Generators;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;

namespace Slipways.Main.Generation.Placeholders
{
	public class PlaceholderEngine : IPlanetGenerationEngine
	{
		/// <summary>
		/// Read by reflection in PlanetGenerationService to register this engine under
		/// "placeholder".
		/// </summary>
		public static readonly string EngineID = "placeholder";
		private PlanetKind _kind;
		private PlaceholderEngineConfig _config;

		public EngineConfig Configuration => _config;

		public PlaceholderEngine(PlanetKind kind)
		{
			_kind = kind;
		}

		/// <summary>
		/// Matches the EngineFactory delegate and is bound by the name "Create"; the registry
		/// argument is unused.
		/// </summary>
		public static IPlanetGenerationEngine Create(ServiceRegistry a, PlanetKind kind) { return new PlaceholderEngine(kind); }

		public void Configure(Dictionary<string, object> configValues)
		{
			_config = new PlaceholderEngineConfig(configValues);
		}

		public PlanetBlending GetBlendingParameters(Material material)
		{
			return null;
		}

		public void UseParameters(IReadOnlyDictionary<string, GenerationParameter> a) { }

		public void FixupMaterialAfterCopy(Material original, Material copy) { }

		public Task<GeneratedPlanet> Generate(Vector3 seed)
		{
			// The 512 by 256 single-channel (R8) map is twice as wide as it is tall, like the
			// other generated planet maps.
			var perlin = new PerlinGenerator(
				_config.generation,
				width: 512,
				height: 256,
				TextureFormat.R8);
			var texture = perlin.GenerateNoise(seed, 1, false);
			
			var material = new Material(_config.main);
			material.SetTexture("_BaseMap", texture);
			// The kind needs at least two colors, otherwise indexing throws.
			material.SetColor("_Color1", _kind.Colors[0]);
			material.SetColor("_Color2", _kind.Colors[1]);

			ScenePurge.Register(texture);
			
			return Task.FromResult(new GeneratedPlanet()
			{
				mainMaterial = material,
				engine = this,
				globeSize = 1f,
				data = new GlobesData(
					this,
					new GeneratedGlobe
					{
						material = material,
						size = 1f,
					}),
			});
		}

		public Material ApplyZoomedOverrides(Material original)
		{
			// Unlike PlanetEngineBase, this applies no zoomed values and no fixup.
			return new Material(original);
		}
	}

	public class PlaceholderEngineConfig : EngineConfig
	{
		public Material main;
		public Material generation; // paints base texture
		
		public PlaceholderEngineConfig(IReadOnlyDictionary<string, object> values) : base(values) {}
	}
}
