/*
 * Generates planets by stamping line, cap and vent shapes from an atlas texture into the colour
 * channels of a 1024x512 layer texture, which a shader turns into a terrain map; the height map is
 * flat grey. One RNG seeded from the seed vector drives every random choice. Trench polylines are
 * generated once and stamped three times, so each trench's thin line, wide line and end vent line
 * up. Subclasses reuse the stamping and trench helpers.
 */
using Meve.Randomizing;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Generation.Stamps;
using Slipways.Main.Things.Planets;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Stamp = Slipways.Main.Generation.Stamps.TextureStamping.Stamp;

namespace Slipways.Main.Generation.Forges;


public class ForgeworldEngine : PlanetEngineBase<ForgeEngineConfig>
{
	public static readonly string EngineID = "forge";

	public ForgeworldEngine(PlanetKind kind) : base(kind) { }

	public static IPlanetGenerationEngine Create(Meve.Worlds.Services.ServiceRegistry _, PlanetKind kind)
	{
		return new ForgeworldEngine(kind);
	}

	protected static readonly Dictionary<string, string> Defaults = new()
	{
		["seaLevel"] = "-0.1",
		["sandiness"] = "0",
	};

	public override Dictionary<string, string> DefaultParameters
	{
		get { return Defaults; }
	}

	public override async Task<GeneratedPlanet> Generate(Vector3 seed)
	{
		var material = new Material(_config.main);
		material.name = material.name + $"[{seed}]";
		GenerationParameter.SetAll(_parameters.Values, "main", material);

		// Hashing the seed vector makes the layout repeat for the same seed, as long as the order
		// of RNG draws below is kept.
		var rng = new RNG(seed.GetHashCode());

		// A 2x1 texture cleared to 0.5 grey gives the planet a uniform height with no relief.
		RenderTexture heightMap = new RenderTexture(2, 1, 0, RenderTextureFormat.R8);
		TextureDrawing.ClearToColor(heightMap, new Color(0.5f, 0.5f, 0.5f));

		var layers = GenerateTechnoLayers(rng);
		var terrainMap = await GenerateTerrain(layers, null);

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

	protected virtual Texture GenerateTechnoLayers(IRNG rng)
	{
		// Each colour channel of this target holds one layer. Red holds the small random strokes.
		// Green holds the wide strokes, caps, wide trench lines and vents. Blue holds the thin
		// trench lines.
		var target = new RenderTexture(1024, 512, 0, RenderTextureFormat.ARGB32);
		target.Create();
		G.Collector.Collect(target);
		TextureDrawing.ClearToColor(target, new Color(0, 0, 0, 0));

		var layerA = MakeStampMaterial(_config.lines, new Color(1, 0, 0, 0));
		var layerB = MakeStampMaterial(_config.lines, new Color(0, 1, 0, 0));
		var layerC = MakeStampMaterial(_config.lines, new Color(0, 0, 1, 0));
		var vents = MakeStampMaterial(_config.vents, new Color(0, 1, 0, 0));

		// The stamp sequences are lazy iterators, so they draw from the RNG only when ApplyStamps
		// enumerates them. Reordering these calls changes the layout for a given seed.
		ApplyStamps(RandomStampLayer(rng, 1000, 0.13f, 0.125f), layerA, target);
		ApplyStamps(RandomStampLayer(rng, 80, 0.3f, 0.15f), layerB, target);
		ApplyStamps(CapStamps(), layerB, target);

		// The same 13 trenches are reused by the next three passes, so each trench's thin line,
		// wide line and vent coincide.
		var trenches = GenerateTrenches(rng, 13);

		ApplyStamps(TrenchStamps(trenches, 0.03f), layerC, target);
		ApplyStamps(TrenchStamps(trenches, 0.06f), layerB, target);

		ApplyStamps(TrenchVents(trenches), vents, target);

		return target;
	}

	protected Task<Texture> GenerateTerrain(Texture layers, Texture? sand)
	{
		var gen = new PlanetTextureGenerator(_config.terrgen, 1024, TextureFormat.ARGB32)
			.UseMap("Layer", layers)
			.UseMap("Sand", sand)
			.UseParameters(_parameters, "terrain");
		G.Collector.Collect(gen);

		return gen.Generate(mipmaps: true);
	}

	protected void ApplyStamps(IEnumerable<Stamp> generated, Material mat, RenderTexture target)
	{
		TextureStamping.ApplyStamps(TextureStamping.WrapStamps(generated), mat, target);
	}

	protected Material MakeStampMaterial(Material source, Color layerColor, Color? bColor = null)
	{
		var mat = new Material(source);
		mat.SetColor("_LayerA", layerColor);
		// _LayerB is set only when a second colour is passed; otherwise the copy keeps the source
		// material's value.
		if (bColor is Color b)
			mat.SetColor("_LayerB", bColor ?? Color.white);
		G.Collector.Collect(mat);
		return mat;
	}

	protected static readonly Vector2[] CapPositions = new Vector2[]
	{
		new(0.5f, 0.1f),
		new(0.5f, 1.1f),
	};

	protected static readonly Vector2[] TrenchPositions = new Vector2[]
	{
		new(0.5f, 0.35f),
		new(0.5f, 0.79f),
	};

	protected IEnumerable<Stamp> CapStamps()
	{
		for (int i = 0; i < 2; i++)
		{
			var posCap = CapPositions[i];
			var posTrench = TrenchPositions[i];

			yield return new Stamp
			{
				position = posTrench,
				rotation = 0,
				size = new(2.1f, 0.03f),
				vertexColor = Color.white,
				texPos = new(15 / 16f, 0.5f),
				texSize = new(2 / 16f, 1f),
			};
			yield return new Stamp
			{
				position = posCap,
				rotation = 0,
				size = new(2.1f, 0.32f),
				vertexColor = Color.white,
				texPos = new(1 / 16f, 0.5f),
				texSize = new(2 / 16f, 1f),
			};
		}
	}

	protected IEnumerable<Stamp> RandomStampLayer(IRNG rng, int count, float baseSize, float lineWidth)
	{
		for (int i = 0; i < count; i++)
		{
			var position = rng.PointIn(new Rect(0, 0, 1, 1));
			// stripIndex 0–3 picks the 2/16-wide atlas column at texPos x 1/16, 3/16, 5/16 or
			// 7/16. Rotation is a multiple of 45 degrees. For the first layer each stroke is
			// 0.01625 wide by 0.13 tall.
			var stripIndex = rng.Int(4);
			yield return new Stamp
			{
				position = position,
				rotation = rng.Int(8) * 45f,
				size = new(baseSize * lineWidth, baseSize),
				vertexColor = Color.white,
				texPos = new(1 / 16f + stripIndex * 2 / 16f, 0.5f),
				texSize = new(2 / 16f, 1f),
			};
		}
	}

	protected IEnumerable<Stamp> RandomVents(IRNG rng, int count, float baseSize)
	{
		// Each vent shrinks by the same factor, so the last is about 0.6 of baseSize. With count 5
		// the factor is about 0.903, and vent 4 gets 0.6^0.8, about 0.665 of baseSize.
		float sizeFactor = Mathf.Pow(0.6f, 1f / count);

		for (int i = 0; i < count; i++)
		{
			var position = rng.PointIn(new Rect(0, 0.2f, 1, 0.55f));
			var size = Mathf.Pow(sizeFactor, i) * baseSize;
			yield return new Stamp
			{
				position = position,
				rotation = rng.Int(8) * 45f,
				size = Vector2.one * size,
				vertexColor = Color.white,
				texPos = new(2 / 16f, 0.5f),
				texSize = new(4 / 16f, 1f),
			};
		}
	}

	/// <summary>
	/// A trench is a polyline in texture coordinates, plus the size of the vent at its last point
	/// and the direction of its final segment. Branching trenches start from that direction.
	/// </summary>
	public class Trench
	{
		public List<Vector2> points;
		public float ventSize;
		public int lastDirection;
	}

	protected Trench GenerateRandomTrench(IRNG rng, Vector2 startPoint, int direction)
	{
		var points = new List<Vector2>() { startPoint };
		// The chance of adding another segment starts at 1.6 and is multiplied by 0.6 after each
		// one (1.6, 0.96, 0.576, ...), so long trenches are rare.
		float probability = 1.6f;
		var lastPoint = startPoint;
		int lastDirection = 0;

		while (rng.WithProbability(probability))
		{
			float distance = rng.Float(0.06f, 0.12f);
			// Direction counts 45-degree steps counterclockwise from +x: 2 points up (+y) and 6
			// points down. Values outside 0–7 give the same angles.
			var unit = (Vector2)(Quaternion.Euler(0, 0, direction * 45) * Vector3.right);
			var place = Vector2.Scale(distance * unit, new Vector2(1, 1));
			lastPoint += place;
			points.Add(lastPoint);
			lastDirection = direction;

			float v = rng.Float(-1f, 1f);
			// After each segment the trench turns left or right, by the sign of v: 90 degrees when
			// |v| > 0.5, otherwise 45. lastDirection keeps the pre-turn value of the segment just
			// drawn.
			if (Mathf.Abs(v) > 0.5f)
			{
				direction += (int)(2 * Mathf.Sign(v));
			}
			else
			{
				direction += (int)Mathf.Sign(v);
			}
			probability *= 0.6f;
		}

		return new Trench()
		{
			points = points,
			ventSize = rng.Float(0.12f, 0.225f) * rng.Float(0.5f, 1f),
			lastDirection = lastDirection,
		};
	}

	protected List<Trench> GenerateTrenches(IRNG rng, int count)
	{
		var trenches = new List<Trench>();

		for (int i = 0; i < count; i++)
		{
			Vector2 startPoint;
			int startDirection;

			// The first trench always starts fresh. Later ones start fresh with 0.6 chance;
			// otherwise they branch from the end of a random existing trench.
			if (rng.Float(0f, 1f) < 0.6f || trenches.Count == 0)
			{
				var edge = rng.WithProbability(0.66f);
				// Start x spreads trenches evenly, with a jitter of ±0.3/count. For count 13,
				// trench 6 starts near 0.46 ± 0.023.
				var horizontalOffset = i * 1f / count + rng.Float(-1f, 1f) * 0.3f / count;
				// Two thirds start at y 0.76 heading down (6) and the rest at y 0.36 heading up
				// (2). Then 8% are flipped by adding 4 mod 8, and rounding a ±0.7 draw tilts some
				// by one step.
				startPoint = new Vector2(horizontalOffset, edge ? 0.76f : 0.36f);
				startDirection = edge ? 6 : 2;
				if (rng.WithProbability(0.08f))
					startDirection = (startDirection + 4) % 8;

				startDirection += Mathf.RoundToInt(rng.Float(-0.7f, 0.7f));
			}
			else
			{
				var last = rng.Pick(trenches);
				startPoint = last.points.Last();
				startDirection = last.lastDirection + rng.Int(-1, 2);
			}

			var trench = GenerateRandomTrench(rng, startPoint, startDirection);
			trenches.Add(trench);
		}

		return trenches;
	}

	protected IEnumerable<Stamp> TrenchStamps(IEnumerable<Trench> trenches, float lineWidth)
	{
		return trenches.SelectMany(t => TrenchStamps(t, lineWidth));
	}

	protected IEnumerable<Stamp> TrenchStamps(Trench trench, float lineWidth)
	{
		for (int i = 0; i < trench.points.Count - 1; i++)
			yield return TrenchLineStamp(trench.points[i], trench.points[i + 1], lineWidth);
	}

	protected IEnumerable<Stamp> TrenchVents(IEnumerable<Trench> trenches)
	{
		foreach (var trench in trenches)
		{
			var point = trench.points.Last();
			var size = trench.ventSize;

			yield return new Stamp
			{
				position = point,
				rotation = 0,
				size = Vector2.one * size,
				vertexColor = Color.white,
				texPos = new(2 / 16f, 0.5f),
				texSize = new(4 / 16f, 1f),
			};
		}
	}

	protected Stamp TrenchLineStamp(Vector2 a, Vector2 b, float lineWidth)
	{
		// Subtracting 90 degrees lays the stamp's local up axis along the segment from a to b.
		var angle = Mathf.Atan2(b.y - a.y, b.x - a.x) * 180f / Mathf.PI - 90f;
		var direction = Quaternion.Euler(0f, 0f, angle) * Vector3.up;
		float length = Vector2.Distance(a, b);
		// Horizontal distance counts double in the length: a horizontal segment gets modifier 2
		// and a vertical one gets 1.
		var modifier = Mathf.Sqrt(direction.x * direction.x * 4f + direction.y * direction.y);
		length *= modifier;

		var position = (a + b) * 0.5f;
		// Wraps the midpoint's x into [0, 1): 1.3 becomes 0.3 and -0.2 becomes 0.8.
		position.x -= Mathf.Floor(position.x);

		return new Stamp
		{
			position = position,
			rotation = angle,
			size = new(lineWidth, length + lineWidth),
			vertexColor = Color.white,
			texPos = new(1 / 16f, 0.5f),
			texSize = new(2 / 16f, 1f),
		};
	}
}
