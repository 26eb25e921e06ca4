/*
 * Builds lava planets as two nested globes. Generate copies the configured main material, applies
 * the "main" parameters, and attaches a Perlin height map and a uniform terrain map to the copy.
 * It also switches on a disassembly effect and builds one sharded sphere mesh. The result carries
 * a LavaGlobes object, which later spawns two renderers for each view: the sharded shell drawn
 * with the main material, and the plain globe mesh beneath it drawn with the lava material at a
 * smaller scale.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Meve.Randomizing;
using Meve.Worlds.Services;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Rendering;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;

namespace Slipways.Main.Generation.Lavas
{
	public class LavaEngine : PlanetEngineBase<LavaEngineConfig>
	{
		#region Constants
		
		/// <summary>
		/// Returned through DefaultParameters; the value is kept as a string like every other
		/// parameter in the dictionary.
		/// </summary>
		private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>()
		{
			["seaLevel"] = "-0.5"
		};
		public static readonly string EngineID = "lava";
		#endregion

		private ServiceRegistry _services;

		public LavaEngine(ServiceRegistry services, PlanetKind kind) : base(kind)
		{
			_services = services;
		}

		public static IPlanetGenerationEngine Create(ServiceRegistry services, PlanetKind kind)
		{
			return new LavaEngine(services, kind);
		}

		public override Dictionary<string, string> DefaultParameters => Defaults;

		public override void Configure(Dictionary<string, object> configValues)
		{
			base.Configure(configValues);
			// The tagged lava material is stored back into the config, and Generate hands this
			// same instance to every planet as its underlayer without copying it.
			_config.lava = PlanetEngines.TagMaterial(_config.lava, "lava");
		}

		public override async Task<GeneratedPlanet> Generate(Vector3 seed)
		{
			// Copying keeps the per-seed textures, keywords and name off the shared config
			// material, so planets built from other seeds are unaffected.
			Material main = new Material(_config.main);
			Material lmain = _config.lava;
			main.name += $"[{seed}]";
			GenerationParameter.SetAll(_parameters.Values, "main", main, true);
			
			RNG r = new RNG((long)seed.GetHashCode());
			Texture heightMap = GeneratePerlin(_config.height, seed);
			// The terrain map is one flat red 256x256 texture rather than a generated one, so
			// every point of the surface samples the same terrain value.
			Texture terrainMap = TextureGeneration.SolidColor(256, 256, TextureFormat.ARGB32, Color.red, false, false);
			
			main.SetTexture("_HeightMap", heightMap);
			main.SetTexture("_TerrainMap", terrainMap);
			main.EnableKeyword("_DISASSEMBLY");
			main.SetFloat("_Disassembly", 1.0f);
			main.SetFloat("_DisassemblyScale", 0.8f);
			ScenePurge.Register(heightMap, terrainMap);

			// Terrains are optional; when none are configured, the material keeps only the
			// settings made above.
			_config.terrains?.ConfigurePlanetMaterial(main);

			DVGenerationSupport support = _services.Get<PlanetGenerationService>().generationSupport;

			// One mesh serves both the map view and the closeup view, so both show the same 50
			// shards.
			Mesh closeup = CreateMesh(support.mapGlobeMesh, 0.08f);
			
			return new GeneratedPlanet
			{
				mainMaterial = main,
				engine = this,
				globeSize = 1.0f,
				data = new LavaGlobes(this)
				{
					MainLayerMaterial = main,
					MapMesh = closeup,
					CloseupMesh = closeup,
					UnderlayerMaterial = lmain,
					UnderlayerScale = 0.9f
				}
			};
		}

		/// <summary>
		/// Breaks baseMesh into 50 fragments extruded by depth, with a fixed UV extrusion of 0.1;
		/// Generate passes the support globe mesh and 0.08.
		/// </summary>
		private Mesh CreateMesh(Mesh baseMesh, float depth)
		{
			return ShardedSphereGeneration.Generate(new ShardedSphereGeneration.GenerationSettings
			{
				baseMesh = baseMesh,
				extrudeDepth = depth,
				extrudeUVDepth = 0.1f,
				fragmentCount = 50
			});
		}

		/// <summary>
		/// Renders noise from the seed into a 1024x512 texture with a single half-float channel.
		/// </summary>
		private static Texture GeneratePerlin(Material generationMaterial, Vector3 genSeed)
		{
			PerlinGenerator pgen = new PerlinGenerator(generationMaterial, 1024, 512, TextureFormat.RHalf);
			return pgen.GenerateNoise(genSeed, 1f, true);
		}
	}

	/// <summary>
	/// Two-layer visual data for a lava planet: an outer sharded shell and an inner solid globe
	/// scaled by UnderlayerScale.
	/// </summary>
	class LavaGlobes : IGeneratedData
	{ 
		public IPlanetGenerationEngine SourceEngine { get; }
		public Material MainLayerMaterial { get; set; }
		public Material UnderlayerMaterial { get; set; }
		public Mesh MapMesh { get; set; }
		public Mesh CloseupMesh { get; set; }
		/// <summary>
		/// Defaults to 1, which would make the underlayer the same size as the shell; Generate sets
		/// 0.9 so it sits inside.
		/// </summary>
		public float UnderlayerScale { get; set; } = 1.0f;
		public float GlobeSize { get; set; } = 1.0f;
		
		public LavaGlobes(IPlanetGenerationEngine sourceEngine)
		{
			SourceEngine = sourceEngine;
		}
		
		/// <summary>
		/// Objects are only created as the sequence is enumerated, shell first, then underlayer.
		/// With GlobeSize 1 and UnderlayerScale 0.9, the shell gets scale 0.5 and the underlayer
		/// 0.45, both rotated -90 degrees about X.
		/// </summary>
		public IEnumerable<MeshRenderer> SpawnMapVisuals(DVGenerationSupport support, Transform targetTransform)
		{
			var lava = MeshGeneration.CreateGameObjectForRendering(MapMesh, MainLayerMaterial, targetTransform);
			lava.transform.localScale = GlobeSize * 0.5f * Vector3.one;
			lava.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			yield return lava.GetComponent<MeshRenderer>();

			GameObject underlayer = MeshGeneration.CreateGameObjectForRendering(support.mapGlobeMesh, UnderlayerMaterial, targetTransform);
			underlayer.transform.localScale = GlobeSize * 0.5f * UnderlayerScale * Vector3.one;
			underlayer.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			yield return underlayer.GetComponent<MeshRenderer>();
		}

		/// <summary>
		/// Same two layers and scales as the map view, but each material first goes through the
		/// engine's ApplyZoomedOverrides, and 9 is passed as an extra argument to object creation.
		/// </summary>
		public IEnumerable<MeshRenderer> SpawnCloseupVisuals(DVGenerationSupport support, Transform targetTransform)
		{
			Mesh mesh = CloseupMesh;
			Material main = SourceEngine.ApplyZoomedOverrides(MainLayerMaterial);
			var lava = MeshGeneration.CreateGameObjectForRendering(mesh, main, targetTransform, 9);
			lava.transform.localScale = GlobeSize * 0.5f * Vector3.one;
			lava.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			yield return lava.GetComponent<MeshRenderer>();

			mesh = support.mapGlobeMesh;
			Material ulyr = SourceEngine.ApplyZoomedOverrides(UnderlayerMaterial);
			GameObject underlayer = MeshGeneration.CreateGameObjectForRendering(mesh, ulyr, targetTransform, 9);
			underlayer.transform.localScale = GlobeSize * 0.5f * UnderlayerScale * Vector3.one;
			underlayer.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			yield return underlayer.GetComponent<MeshRenderer>();
		}
	}

	public class LavaEngineConfig: EngineConfig
	{
		public Material main;
		public Material height;
		public Material lava;

		public LavaEngineConfig(IReadOnlyDictionary<string, object> values) : base(values)
		{

		}
	}
}
