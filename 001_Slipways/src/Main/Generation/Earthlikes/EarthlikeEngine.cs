/*
 * Generates an earth-like planet from shader materials. Two Perlin noise maps, height and
 * vegetation, feed a temperature map, and all three feed a terrain map. The terrain and height
 * maps are then placed on a copy of the main material. Parameters are matched by prefix ("main",
 * "temp" or "terrain") to the step that uses them, and EarthlikeEngineConfig supplies the material
 * for each step.
 */
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Rendering.Generators;
using Slipways.Rendering.PerlinNoises;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Main.Generation.Earthlikes;

public class EarthlikeEngine : PlanetEngineBase<EarthlikeEngineConfig>
{
	public static readonly string EngineID = "earth";

	public EarthlikeEngine(PlanetKind kind) : base(kind) { }

	public static IPlanetGenerationEngine Create(ServiceRegistry _, PlanetKind kind)
	{
		return new EarthlikeEngine(kind);
	}

	/// <summary>
	/// Default parameter strings. Their "terrain." and "temp." prefixes line up with the prefixes
	/// passed to UseParameters in the generators below.
	/// </summary>
	private static readonly Dictionary<string, string> Defaults = new()
	{
		["seaLevel"] = "0",
		["terrain.grassThreshold"] = "0.25",
		["terrain.forestThreshold"] = "0.55",
		["terrain.vegetationBonus"] = "0",
		["terrain.mountainThreshold"] = "0.3",
		["terrain.cliffThreshold"] = "0.5",
		["temp.minTemp"] = "0",
		["temp.maxTemp"] = "1",
		["temp.heightBonus"] = "-0.3",
		["temp.fluctuation"] = "0.6",
	};

	public override Dictionary<string, string> DefaultParameters
	{
		get { return Defaults; }
	}

	public override async Task<GeneratedPlanet> Generate(Vector3 seed)
	{
		var material = new Material(_config.main);
		// Appending the seed gives each copied material a name that differs per seed.
		material.name = material.name + $"[{seed}]";
		GenerationParameter.SetAll(_parameters.Values, "main", material);

		var heightMap = GeneratePerlin(_config.height, seed);
		// Offsetting the seed by 10 on each axis keeps the vegetation noise from matching the
		// height noise.
		var vegeMap = GeneratePerlin(_config.vege, seed + Vector3.one * 10);

		// Temperature must finish first because the terrain generator reads it as its "temp" map.
		var tempMap = await GenerateTemperature(heightMap, vegeMap);
		var terrainMap = await GenerateTerrain(heightMap, vegeMap, tempMap);

		material.SetTexture("_HeightMap", heightMap);
		material.SetTexture("_TerrainMap", terrainMap);
		_config.terrains?.ConfigurePlanetMaterial(material);

		// The vegetation and temperature maps are only inputs, so they go to the collector. The
		// height and terrain maps stay on the material and are registered with ScenePurge instead.
		G.Collector.Collect(vegeMap, tempMap);
		ScenePurge.Register(heightMap, terrainMap);

		return new GeneratedPlanet()
		{
			mainMaterial = material,
			engine = this,
			globeSize = 1,
			data = new GlobesData(this, new() { material = material, size = 1f }),
		};
	}

	private static Texture GeneratePerlin(Material generationMaterial, Vector3 genSeed)
	{
		var gen = new PerlinGenerator(generationMaterial, 1024, 512, TextureFormat.R8);
		return gen.GenerateNoise(genSeed, 1f, true);
	}

	private Task<Texture> GenerateTemperature(Texture heightMap, Texture fluctMap)
	{
		var gen = new PlanetTextureGenerator(_config.tempgen, 512, TextureFormat.R8);
		G.Collector.Collect(gen);
		return gen
			.UseMap("height", heightMap)
			.UseMap("fluct", fluctMap)
			.UseParameters(_parameters, "temp")
			.Generate(mipmaps: true, filtering: FilterMode.Bilinear);
	}

	private Task<Texture> GenerateTerrain(Texture heightMap, Texture vegeMap, Texture tempMap)
	{
		var gen = new PlanetTextureGenerator(_config.terrgen, 1024, TextureFormat.ARGB32);
		G.Collector.Collect(gen);
		return gen
			.UseMap("height", heightMap)
			.UseMap("vege", vegeMap)
			.UseMap("temp", tempMap)
			.UseParameters(_parameters, "terrain")
			.Generate(mipmaps: true);
	}
}

public class EarthlikeEngineConfig : EngineConfig
{
	public EarthlikeEngineConfig(IReadOnlyDictionary<string, object> values) : base(values) { }

	public Material main;
	public Material height;
	public Material vege;
	public Material terrgen;
	public Material tempgen;
}
