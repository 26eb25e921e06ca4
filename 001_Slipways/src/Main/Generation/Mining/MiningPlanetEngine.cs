/*
 * Builds mining planets from a seeded chain of texture passes. Generate copies the main material
 * and seeds an RNG from the seed's hash. It places the type texture at a random offset and renders
 * a Perlin height map, then stamps craters and crystal veins into that height map. The same
 * crystals, recoloured white, are stamped into a black terrain mask. Height, type and mask then
 * feed a PlanetTextureGenerator whose output becomes the surface texture. Every random choice
 * comes from the one RNG, so changing the order of calls changes the planet a seed produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Meve.Randomizing;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Generation.Stamps;
using Slipways.Main.Things.Planets;
using Slipways.Rendering;
using Slipways.Rendering.Generators;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;

namespace Slipways.Main.Generation.Mining
{
	public class MiningEngineConfig: EngineConfig
	{
		public Material main;
		public Material height;
		public Material terrgen;
		public Material heightStamps;
		public Material terrainStamps;
		public Texture2D types;

		public MiningEngineConfig(IReadOnlyDictionary<string, object> values) : base(values)
		{

		}
	}

	public class MiningPlanetEngine : PlanetEngineBase<MiningEngineConfig>
	{
		#region Constants
		
		private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>()
		{
			["seaLevel"] = "-0.5"
		};

		public static readonly string EngineID = "mining";

		/// <summary>
		/// The texPos constants are quadrant centres of the stamp texture, and StampSize is just
		/// under half, so each stamp reads one quadrant.
		/// </summary>
		private static readonly Vector2 CraterPos = new Vector2(0.25f, 0.75f);

		private static readonly Vector2 StampSize = Vector2.one * 0.495f;
		
		private static readonly Vector2 CrystalHeight = new Vector2(0.25f, 0.25f);
		
		private static readonly Vector2 CrystalTerrain = new Vector2(0.75f, 0.25f);
		#endregion

		public MiningPlanetEngine(PlanetKind kind) : base(kind)
		{
			
		}

		/// <summary>
		/// The service registry is accepted for a matching factory signature but not used.
		/// </summary>
		public static IPlanetGenerationEngine Create(ServiceRegistry a, PlanetKind kind)
		{
			return new MiningPlanetEngine(kind);
		}

		public override Dictionary<string, string> DefaultParameters => Defaults;

		public override async Task<GeneratedPlanet> Generate(Vector3 seed)
		{
			Material main = new Material(_config.main);
			main.name += $"[{seed}]";
			GenerationParameter.SetAll(_parameters.Values, "main", main, true);
			
			RNG r = new RNG((long)seed.GetHashCode());

			// The type texture is shifted by a random point in the unit square and scaled by 0.15;
			// both the crater and crystal passes sample it to decide where stamps may appear.
			ScaledTexture types = new ScaledTexture(_config.types, r.PointIn(new Rect(0f, 0f, 1f, 1f)), Vector2.one * 0.15f);
			Texture heightMap = GeneratePerlin(_config.height, seed);

			TextureStamping.ApplyStamps(GenerateCraters(r, 2000, types), _config.heightStamps, heightMap as RenderTexture);

			// ToList fixes one set of crystals. GenerateCrystals draws from the RNG as it is
			// enumerated, so enumerating it twice would stamp different crystals into the height
			// map and the terrain mask.
			var crystals = GenerateCrystals(r, 5, 200, types).ToList();
			TextureStamping.ApplyStamps(crystals, _config.heightStamps, heightMap as RenderTexture);

			// Crystals are re-pointed at the terrain quadrant and turned full white, so the mask
			// marks crystal positions at full strength while the height stamps above used 0.5.
			var coloredCrystals = crystals.Select(c =>
			{
				c.vertexColor = Color.white;
				c.texPos = CrystalTerrain;
				return c;
			}).ToList();
			// A black single-channel 1024x512 mask; only crystal stamps brighten it, and
			// GenerateTerrain binds it as "crystal".
			Texture terrainMap = TextureGeneration.SolidColor(1024, 512, TextureFormat.R8, Color.black, false, true);
			G.Collector.Collect(terrainMap, 300);
			TextureStamping.ApplyStamps(coloredCrystals, _config.terrainStamps, terrainMap as RenderTexture);
			
			Texture surf = await GenerateTerrain(heightMap, types, terrainMap);
			
			main.SetTexture("_HeightMap", heightMap);
			main.SetTexture("_TerrainMap", surf);
			main.SetVector("_ColorScale", Vector2.one * 1f);
			main.SetVector("_ColorOffset", r.PointIn(new Rect(0f, 0f, 1f, 1f)));
			ScenePurge.Register(heightMap, surf);

			_config.terrains?.ConfigurePlanetMaterial(main);
			return new GeneratedPlanet
			{
				mainMaterial = main,
				engine = this,
				globeSize = 1.0f,
				data = new GlobesData(this, new GeneratedGlobe{ material = main, size = 1.0f})
			};
		}

		/// <summary>
		/// Picks count candidate points in the band y 0.1 to 0.9 and keeps each with a chance taken
		/// from the type texture's red channel. For example, red 0.5 gives InverseLerp(0.03, -0.05,
		/// 0) = 0.375, red at or below 0.45 gives 1, and red at or above 0.53 gives 0. Size is the
		/// product of two uniform draws times chance times 0.065, so it never exceeds 0.065.
		/// </summary>
		private IEnumerable<TextureStamping.Stamp> GenerateCraters(IRNG rng, int count, ScaledTexture typeTexture)
		{
			Rect area = new Rect(0, 0.1f, 1f, 0.8f);
			for (int i = 0; i < count; i++)
			{
				Vector2 tpos = rng.PointIn(area);
				float chance = Mathf.InverseLerp(0.03f, -0.05f, typeTexture.SampleAt(tpos).r - 0.5f);
				if (rng.WithProbability(chance))
				{
					float scale = rng.Float(0.0f, 1.0f) * rng.Float(0.0f, 1.0f);
					yield return new TextureStamping.Stamp
					{
						position = tpos,
						rotation = rng.Float(0.0f, 360.0f),
						size = Vector2.one * scale * chance * 0.065f,
						vertexColor = Color.white * 0.25f,
						texPos = CraterPos,
						texSize = StampSize,
					};
				}
			}
		}

		/// <summary>
		/// Each vein is a random walk that starts in the band y 0.1 to 0.9 and heads in a random
		/// direction. A step is d.x times a length-2 vector along that direction plus d.y times a
		/// unit vector across it, with d in [-1,1], scaled by (0.0125, 0.025) in texture axes.
		/// Positions are not clamped to the band.
		/// </summary>
		private IEnumerable<TextureStamping.Stamp> GenerateCrystals(IRNG rng, int veins, int perVein, ScaledTexture typeTexture)
		{
			Rect fullRect = new Rect(0, 0.1f, 1f, 0.8f);
			Rect dRect = new Rect(-1, -1, 2, 2);
			Vector2 dScale = new Vector2(0.5f, 1.0f) * 0.025f;
			for (int j = 0; j < veins; j++)
			{
				Quaternion diagonal = Quaternion.Euler(0, 0, rng.Float(0.0f, 360.0f));
				Vector2 along = diagonal * Vector2.right * 2.0f;
				Vector2 across = diagonal * Vector2.up;
				
				Vector2 position = rng.PointIn(fullRect);
				for (int i = 0; i < perVein; i++)
				{
					Vector2 d = rng.PointIn(dRect);
					position += Vector2.Scale(dScale, along * d.x + across * d.y);

					float hval = typeTexture.SampleAt(position).r - 0.5f;
					// Chance is 0 where red is exactly 0.5 and reaches 1 once red differs from 0.5
					// by at least 0.05. Two rolls must both pass, so red 0.525 gives chance 0.5
					// and a keep rate of 0.25.
					float chance = Mathf.InverseLerp(0.0f, 0.05f, Mathf.Abs(hval));
					if (rng.WithProbability(chance) && rng.WithProbability(chance))
					{
						float scale = rng.Float(0.0f, 1.0f) * rng.Float(0.0f, 1.0f);
						yield return new TextureStamping.Stamp
						{
							position = position,
							rotation = rng.Float(0.0f, 360.0f),
							size = Vector2.one * scale * chance * 0.120f,
							vertexColor = Color.white * 0.5f,
							texPos = CrystalHeight,
							texSize = StampSize,
						};
					}
				}
			}
		}

		/// <summary>
		/// Binds the height map, the offset type texture, the crystal mask and the "terrain"
		/// parameters to the terrgen material, then renders a 1024-sized ARGB32 texture with
		/// trilinear filtering.
		/// </summary>
		private Task<Texture> GenerateTerrain(Texture heightMap, ScaledTexture types, Texture crystals)
		{
			PlanetTextureGenerator gtor = new PlanetTextureGenerator(_config.terrgen, 1024, TextureFormat.ARGB32);
			G.Collector.Collect(gtor, 300);
			return gtor.UseMap("height", heightMap)
				.UseScaledTexture("type", types)
				.UseMap("crystal", crystals)
				.UseParameters(_parameters, "terrain", true)
				.Generate(true, true, FilterMode.Trilinear);
		}

		private static Texture GeneratePerlin(Material generationMaterial, Vector3 genSeed)
		{
			PerlinGenerator pgen = new PerlinGenerator(generationMaterial, 1024, 512, TextureFormat.RHalf);
			return pgen.GenerateNoise(genSeed, 1f, true);
		}
	}
}
