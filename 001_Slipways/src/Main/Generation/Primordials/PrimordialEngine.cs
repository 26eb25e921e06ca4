/*
 * Generates primordial planets from a seed. It builds a height map and a vegetation Perlin map
 * from the seed, with the vegetation seed shifted by 10 on each axis, and derives a terrain map
 * from both on the GPU. It then adjusts the heights using the terrain and binds the adjusted
 * height map and the terrain map to a copy of the main material. Parameters scoped "main", plus
 * unscoped ones, go onto the planet material; those scoped "terrain", plus unscoped ones, go to
 * the terrain generator. The raw maps and the generators are handed to G.Collector and the final
 * maps to ScenePurge.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using Slipways.Rendering.Generators;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;

namespace Slipways.Main.Generation.Primordials
{
	public class PrimordialEngine : PlanetEngineBase<PrimordialEngine.Config>
	{
		public PrimordialEngine(PlanetKind kind) : base(kind) { }

		public static IPlanetGenerationEngine Create(ServiceRegistry a, PlanetKind kind) { return new PrimordialEngine(kind); }
		
		public override Dictionary<string, string> DefaultParameters => Defaults;

		/// <summary>
		/// "1" resolves to a float; being unscoped, it is set on both the main and the terrain
		/// material.
		/// </summary>
		private static readonly Dictionary<string, string> Defaults = new()
		{
			["seaLevel"] = "1",
		};

		public override async Task<GeneratedPlanet> Generate(Vector3 seed)
		{
			var material = new Material(_config.main);
			// Square brackets keep the seed suffix from being read as a "<tag>" by
			// PlanetEngines.MaterialTag.
			material.name += $"[{seed}]";

			// _parameters must already have been set by UseParameters.
			GenerationParameter.SetAll(_parameters.Values, "main", material);

			var heightMap = GeneratePerlin(_config.height, seed);
			// The offset makes the vegetation noise differ from the height noise for the same
			// seed.
			var vegeMap = GeneratePerlin(_config.vege, seed + Vector3.one * 10);
			var terrainMap = await GenerateTerrain(heightMap, vegeMap);
			// Must follow terrain generation, because the height adjustment reads the terrain map.
			var heightAdjusted = await AdjustHeights(heightMap, terrainMap);
			
			material.SetTexture("_HeightMap", heightAdjusted);
			material.SetTexture("_TerrainMap", terrainMap);
			_config.terrains?.ConfigurePlanetMaterial(material);
			
			ScenePurge.Register(heightAdjusted, terrainMap);
			// The unadjusted height map and the vegetation map are only intermediate inputs, so
			// they are handed to the collector rather than kept.
			G.Collector.Collect(vegeMap, heightMap);

			return new GeneratedPlanet()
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
			};
		}
		
		private static Texture GeneratePerlin(Material generationMaterial, Vector3 genSeed)
		{
			var perlin = new PerlinGenerator(
				generationMaterial,
				1024, 512,
				TextureFormat.R8);

			return perlin.GenerateNoise(genSeed, 1, true);
		}

		private Task<Texture> GenerateTerrain(Texture heightMap, Texture vegeMap)
		{
			var terrainer = new PlanetTextureGenerator(_config.terrgen, 1024, TextureFormat.ARGB32);
			// The generator is handed to the collector instead of being disposed here.
			G.Collector.Collect(terrainer, 300);
			
			return terrainer
				.UseMap("height", heightMap)
				.UseMap("vege", vegeMap)
				.UseParameters(_parameters, "terrain")
				.Generate(mipmaps: true, linear: true, filtering: FilterMode.Trilinear);
		}

		private Task<Texture> AdjustHeights(Texture heightMap, Texture terrainMap)
		{
			var heightAdjust = new PlanetTextureGenerator(_config.heightAdjust, 1024, TextureFormat.ARGB32);
			G.Collector.Collect(heightAdjust, 300);

			return heightAdjust
				.UseMap("height", heightMap)
				.UseMap("terrain", terrainMap)
				.Generate(mipmaps: true, linear: true, filtering: FilterMode.Trilinear);
		}

		/// <summary>
		/// Read by reflection in PlanetGenerationService to register this engine under
		/// "primordial".
		/// </summary>
		public static readonly string EngineID = "primordial";
		
		public class Config : EngineConfig
		{
			public Material main;
		
			public Material height;
			public Material heightAdjust;
			public Material vege;

			public Material terrgen;
			public Config(IReadOnlyDictionary<string, object> values) : base(values) {}
		}
	}
}
