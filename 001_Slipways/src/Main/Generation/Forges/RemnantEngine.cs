/*
 * A forge-world variant that adds relief and sand. A Perlin height map, the stamped layer texture
 * (denser, with no caps) and a mirrored Perlin sand map feed the terrain shader. A flatten shader
 * then combines height and terrain into the final height map. All randomness comes from one seeded
 * RNG, drawn in the order height, layers, sand.
 */
using Meve.Randomizing;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using Slipways.Rendering.PerlinNoises;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Main.Generation.Forges;

public class RemnantEngine : ForgeworldEngine
{
	public static readonly string EngineID = "remnant";

	public RemnantEngine(PlanetKind kind) : base(kind) { }

	public new static IPlanetGenerationEngine Create(Meve.Worlds.Services.ServiceRegistry _, PlanetKind kind)
	{
		return new RemnantEngine(kind);
	}

	public override async Task<GeneratedPlanet> Generate(Vector3 seed)
	{
		var material = new Material(_config.main);
		material.name = material.name + $"[{seed}]";
		GenerationParameter.SetAll(_parameters.Values, "main", material);

		var rng = new RNG(seed.GetHashCode());

		// Noise seeds are random points scaled by 20 (height) and 30 (sand), so each planet
		// samples a different region of noise space.
		Texture heightMap = GeneratePerlin(_config.height, 20f * rng.PointInsideUnitSphere(), true);
		var layers = GenerateTechnoLayers(rng);
		var sand = GenerateSandMap(rng);
		var terrainMap = await GenerateTerrain(layers, sand);

		// The raw height map is only an input to the flatten pass, so it is handed to the
		// collector and replaced by the flattened result.
		var flat = await Flatten(heightMap, terrainMap);
		G.Collector.Collect(heightMap);
		heightMap = flat;

		material.SetTexture("_HeightMap", heightMap);
		material.SetTexture("_TerrainMap", terrainMap);

		ScenePurge.Register(heightMap, terrainMap);
		_config.terrains?.ConfigurePlanetMaterial(material);

		return new GeneratedPlanet()
		{
			mainMaterial = material,
			engine = this,
			globeSize = 1,
			data = new GlobesData(this, new() { material = material, size = 1f }),
		};
	}

	protected override Texture GenerateTechnoLayers(IRNG rng)
	{
		var target = new RenderTexture(1024, 512, 0, RenderTextureFormat.ARGB32);
		target.Create();
		G.Collector.Collect(target);
		TextureDrawing.ClearToColor(target, new Color(0, 0, 0, 0));

		var layerA = MakeStampMaterial(_config.lines, new Color(1, 0, 0, 0));
		// Unlike the base version, layers B, C and vents also write alpha through _LayerB, and the
		// thin trench lines go to alpha instead of blue.
		var layerB = MakeStampMaterial(_config.lines, new Color(0, 1, 0, 0), new Color(0, 0, 0, 1));
		var layerC = MakeStampMaterial(_config.lines, new Color(0, 0, 0, 1), new Color(0, 0, 0, 1));
		var vents = MakeStampMaterial(_config.vents, new Color(0, 1, 0, 0), new Color(0, 0, 0, 1));

		ApplyStamps(RandomStampLayer(rng, 1000, 0.13f, 0.125f), layerA, target);
		ApplyStamps(RandomStampLayer(rng, 130, 0.3f, 0.15f), layerB, target);

		// There are more wide strokes (130) and trenches (17) than in the base engine, and no cap
		// stamps.
		var trenches = GenerateTrenches(rng, 17);

		ApplyStamps(TrenchStamps(trenches, 0.03f), layerC, target);
		ApplyStamps(TrenchStamps(trenches, 0.06f), layerB, target);

		ApplyStamps(TrenchVents(trenches), vents, target);

		return target;
	}

	protected Task<Texture> Flatten(Texture height, Texture terrain)
	{
		var gen = new PlanetTextureGenerator(_config.flatten, 1024, TextureFormat.ARGB32)
			.UseMap("Height", height)
			.UseMap("Terrain", terrain)
			.UseParameters(_parameters, "flatten");
		G.Collector.Collect(gen);

		return gen.Generate(mipmaps: true);
	}

	protected Texture GenerateSandMap(IRNG rng)
	{
		var t = GeneratePerlin(_config.sandNoise, 30f * rng.PointInsideUnitSphere(), false);
		// Mirror wrapping makes lookups outside 0–1 reflect back into the texture.
		t.wrapMode = TextureWrapMode.Mirror;
		return t;
	}

	protected static Texture GeneratePerlin(Material generationMaterial, Vector3 genSeed, bool mipmaps)
	{
		var gen = new PerlinGenerator(generationMaterial, 1024, 512, TextureFormat.RHalf);
		return gen.GenerateNoise(genSeed, 1f, mipmaps);
	}
}
