/*
 * Produces the layered nebula background. For each layer it renders a flow map and a Perlin noise
 * map and advects the noise along the flow several times. The layers are packed into a
 * Texture2DArray and assigned, with a color offset, to a material that defaults to a private copy
 * of the scene skybox. GenerateAndAssign runs these steps in one blocking call;
 * CoGenerateAndAssign runs them as a coroutine and also reads color and brightness overrides from
 * the game governor's custom data. GenerateInCoroutineAndWait runs the coroutine and returns an
 * awaiter, and it can reuse materials from a static snapshot table that DeleteSnapshots prunes by
 * detail level.
 */
using Meve.Randomizing;
using Meve.Worlds;
using Meve.Worlds.Services;
using Slipways.General.Timing;
using Slipways.Rendering.DetailLevels;
using Slipways.Rendering.Generators;
using Slipways.Rendering.PerlinNoises;
using Slipways.Toplevel.Governing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using G = Slipways.General.G;
using IModel = Meve.Worlds.Models.IModel;

#pragma warning disable IDE1006 // Naming Styles

namespace Slipways.Rendering.Nebulas
{
	public class NebulaGenerator : MonoBehaviourService
	{
		public int textureSize = 1024;
		public int layers = 5;
		/// <summary>
		/// Sets the spread of noise offsets across layers; it is scaled so the layers span from 1
		/// to 1 + 7 × layerDistance whatever the layer count.
		/// </summary>
		public float layerDistance = 2f;
		public int flowIterations = 30;

		public Shader flowAssemblerShader;
		public Material generationMaterial;

		public Material flowMapDirection;
		public Material flowMapStrength;

		public Material flowApplication;

		// Private fields and initialization
		private Material _skybox;

		public override void OnInitialize()
		{
			// Works on a copy, so later SetTexture and SetVector calls on _skybox leave the
			// original skybox material untouched.
			_skybox = new Material(RenderSettings.skybox);
			RenderSettings.skybox = _skybox;
		}

		public Material GeneratePreview(long gameSeed, int size = 256, int layers = 2, int flows = 10)
		{
			// Starts from a copy of the active skybox, so the preview never changes the displayed
			// sky; the flow count is left to the detail settings.
			var mat = new Material(RenderSettings.skybox);
			GenerateAndAssign(NumericToVectorSeed(gameSeed), mat, size, layers, null);
			return mat;
		}

		public IAwaiter GenerateInCoroutineAndWait(World world, long gameSeed)
		{
			// Uses the same mapping as NumericToVectorSeed, so a given game seed always yields the
			// same point within radius 40.
			var nebulaSeed = Randomness.PointInsideUnitSphere(new RNG(gameSeed)) * 40;
			return GenerateInCoroutineAndWait(world, nebulaSeed);
		}

		// Materialize the nebulae, right now.
		// Blocking; take note of that before calling.
		public void GenerateAndAssign(
			Vector3? randomSeed = null,
			Material targetMaterial = null,
			int? size = null,
			int? layerCount = null,
			int? flowCount = null)
		{
			var detailSettings = Services.Get<GraphicsDetailService>().CurrentNebulaDetailSettings;

			try
			{
				// Values that are constant for all generation occurrences or get
				// reset each time
				int texSize = size ?? detailSettings.textureSize;
				int layerC = layerCount ?? detailSettings.layerCount;
				int flows = flowCount ?? detailSettings.flowIterations;
				// Example: layerDistance 2 and 5 layers give 3.5, so the layers sample offsets 1,
				// 4.5, 8, 11.5 and 15.
				float effectiveLayerDistance = layerDistance * (7f / (layerC - 1));
				targetMaterial = targetMaterial ?? _skybox;

				var seed = randomSeed ?? UnityEngine.Random.insideUnitSphere * 40;

				// Seeded from the seed vector, so a given seed always gives the same color offset.
				var rng = new RNG(seed.GetHashCode());
				var fmGen = new FlowMapGenerator(flowAssemblerShader, flowMapDirection, flowMapStrength, texSize);

				G.Collector.Collect(fmGen);

				var pGen = new PerlinGenerator(generationMaterial, texSize, texSize, TextureFormat.R8);

				var textures = new Texture[layerC];
				for (int layer = 0; layer < layerC; layer++)
				{
					// The flow map is fed the negated seed and the noise map the seed itself, both
					// at the same per-layer offset.
					var fm = fmGen.Generate(-seed, 1 + layer * effectiveLayerDistance);
					var nm = pGen.GenerateNoise(seed, 1 + layer * effectiveLayerDistance);
					var flowApplied = ApplyFlow(flows, nm, fm, texSize);

					textures[layer] = flowApplied;
					// Only the flow-applied result is kept; both inputs are destroyed once
					// ApplyFlow has read them.
					Destroy(fm);
					Destroy(nm);
				}


				var textureArray = new Texture2DArray(
					texSize,
					texSize,
					layerC,
					TextureFormat.R8,
					false);
				for (int layer = 0; layer < layerC; layer++)
				{
					// Copies each layer into its own slice of the array, then frees the standalone
					// texture.
					Graphics.CopyTexture(textures[layer], 0, textureArray, layer);
					Destroy(textures[layer]);
				}

				{
					detailSettings.ApplyToMaterial(targetMaterial);
					targetMaterial.SetTexture("_NebulaMaps", textureArray);

					// Not sure if I maybe want to have separate colors for
					// each layer? That would make for tricolored nebulae
					// though, which I'm not sold on.
					targetMaterial.SetVector("_ColorOffset", new Vector2(
						rng.Float(1),
						rng.Float(1)));
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		/// <summary>
		/// Static, so snapshots outlive any one generator; each entry holds a material copy and the
		/// detail level it was made at, for DeleteSnapshots.
		/// </summary>
		private static Dictionary<string, (Material material, int detailLevelUsed)> s_snapshots = new Dictionary<string, (Material, int)>();

		public IAwaiter GenerateInCoroutineAndWait(
			World world,
			Vector3? randomSeed = null,
			Material targetMaterial = null,
			int? size = null,
			int? layerCount = null,
			int? flowCount = null,
			string snapshotName = null)
		{
			// A stored snapshot skips generation entirely: its nebula texture and color offset are
			// set on the target, and the texture object is shared rather than duplicated.
			if (snapshotName != null
				&& s_snapshots.ContainsKey(snapshotName))
			{
				Debug.Log("Restoring nebula from snapshot.");
				var snapshot = s_snapshots[snapshotName].material;

				targetMaterial = targetMaterial ?? _skybox;
				targetMaterial.SetTexture("_NebulaMaps", snapshot.GetTexture("_NebulaMaps"));
				targetMaterial.SetVector("_ColorOffset", snapshot.GetVector("_ColorOffset"));

				// This is not a nice way to wait for something we already
				// have. Getting together a Wait Manager specialized in
				// Coroutines would probably be a cool thing though.
				return world.Add(new ConditionAwaiter(() => false));
			}
			else
			{
				Debug.Log("Generating new nebula.");
				Action<Material> afterGeneration = _ => { };

				if (snapshotName != null)
				{
					// A snapshot is taken only when a name is given and the GPU reports more than
					// 1200 MB; it stores a copy of the finished material with the current
					// background quality level.
					afterGeneration = material =>
					{
						if (SystemInfo.graphicsMemorySize > 1200)
						{
							var detailLevel = Services.Get<GraphicsDetailService>().BackgroundQualityLevel;
							s_snapshots[snapshotName] = (new Material(material), detailLevel);
						}
					};
				}

				// Failures inside the coroutine are logged as warnings through onFail rather than
				// passed to the caller.
				var comethru = CoroutineHost.Run(
					() => CoGenerateAndAssign(randomSeed, targetMaterial, size, layerCount, flowCount, afterGeneration),
					onFail: e =>
					{
						Debug.LogWarning("Exception while generating nebula: ");
						Debug.LogWarning(e.StackTrace);
					});
				return world.Add(new GameObjectAwaiter(comethru));
			}
		}

		public void DeleteSnapshots(int notMatchingDetailLevel)
		{
			// Gathers the keys first, because entries cannot be removed from the dictionary while
			// it is being enumerated.
			var deletableSnapshotKeys = s_snapshots
				.Where(kvp => kvp.Value.detailLevelUsed != notMatchingDetailLevel)
				.Select(kvp => kvp.Key)
				.ToArray();

			foreach (var key in deletableSnapshotKeys)
			{
				Debug.Log($"Deleting nebula snapshot for {key}.");
				Destroy(s_snapshots[key].material);
				s_snapshots.Remove(key);
			}
		}

		public IEnumerable CoGenerateAndAssign(
			Vector3? randomSeed = null,
			Material targetMaterial = null,
			int? size = null,
			int? layerCount = null,
			int? flowCount = null,
			Action<Material> afterGenerated = null)
		{
			var detailSettings = Services.Get<GraphicsDetailService>().CurrentNebulaDetailSettings;

			// Values that are constant for all generation occurrences or get
			// reset each time
			int texSize = size ?? detailSettings.textureSize;
			int layerC = layerCount ?? detailSettings.layerCount;

			int flows = flowCount ?? detailSettings.flowIterations;

			float effectiveLayerDistance = layerDistance * (7f / (layerC - 1));
			targetMaterial = targetMaterial ?? _skybox;

			var seed = randomSeed ?? UnityEngine.Random.insideUnitSphere * 40;

			var rng = new RNG(seed.GetHashCode());
			var fmGen = new FlowMapGenerator(flowAssemblerShader, flowMapDirection, flowMapStrength, texSize);

			G.Collector.Collect(fmGen);

			var pGen = new PerlinGenerator(generationMaterial, texSize, texSize, TextureFormat.R8);

			var textures = new Texture[layerC];
			for (int layer = 0; layer < layerC; layer++)
			{
				var fm = fmGen.Generate(-seed, 1 + layer * effectiveLayerDistance);
				var nm = pGen.GenerateNoise(seed, 1 + layer * effectiveLayerDistance);
				var flowApplied = ApplyFlow(flows, nm, fm, texSize);

				textures[layer] = flowApplied;
				Destroy(fm);
				Destroy(nm);
				// Yields after each layer so that generation spreads over several frames.
				yield return null;
			}

			var textureArray = new Texture2DArray(
				texSize,
				texSize,
				layerC,
				TextureFormat.R8,
				false);

			for (int layer = 0; layer < layerC; layer++)
			{
				Graphics.CopyTexture(textures[layer], 0, textureArray, layer);
				Destroy(textures[layer]);
				yield return null;
			}

			{
				detailSettings.ApplyToMaterial(targetMaterial);
				targetMaterial.SetTexture("_NebulaMaps", textureArray);

				// Saved nebula_colors take precedence over the random offset, and a stored
				// nebula_brightness scales whatever _Brightness the material holds after
				// ApplyToMaterial.
				var model = (IModel)G.World.Any<IGameGovernor>();

				var colors = (
					model.CustomData
					.GetAsOr<Vector2?>("nebula_colors", null)
					??
					new Vector2(rng.Float(1), rng.Float(1)));

				targetMaterial.SetVector("_ColorOffset", colors);

				var brightness = model.CustomData.GetAsOr<float?>("nebula_brightness", null);
				if (brightness.HasValue)
				{
					targetMaterial.SetFloat("_Brightness", targetMaterial.GetFloat("_Brightness") * brightness.Value);
				}

				// Runs only after the texture array and the offsets are set, so a snapshot copy
				// taken here is complete.
				afterGenerated?.Invoke(targetMaterial);
			}
			yield return null;
		}

		// Slightly expensive; creates two render textures, one of which is
		// destroyed here and the other handed to the collector.
		private Texture ApplyFlow(int repeats, Texture sourceMap, Texture flowMap, int texSize)
		{
			var material = new Material(flowApplication);
			material.SetTexture("_FlowMap", flowMap);

			var rt = new RenderTexture(texSize, texSize, 0, RenderTextureFormat.R8);
			var rt2 = new RenderTexture(texSize, texSize, 0, RenderTextureFormat.R8);

			// Ping-pongs between two render textures: each pass reads the previous result and
			// writes into the other target.
			var current = sourceMap as Texture;
			var t = rt;
			for (var i = 0; i < repeats; i++)
			{
				material.SetTexture("_SourceMap", current);
				TextureGeneration.DrawToRenderTexture(t, material);

				current = t;
				// Example with 30 repeats: passes write rt, rt2, rt and so on, so the last write
				// lands in rt2, and rt, now the spare, is destroyed below.
				t = (t == rt ? rt2 : rt);
			}

			var applied = current;

			Destroy(t);

			G.Collector.Collect(current);

			return applied;
		}

		/// <summary>
		/// Maps a numeric game seed to a point inside a sphere of radius 40, the same range as the
		/// random fallback seed.
		/// </summary>
		public static Vector3 NumericToVectorSeed(long seed)
		{
			return Randomness.PointInsideUnitSphere(new RNG(seed)) * 40;
		}
	}
}
