/*
 * Fluent builder that renders a texture through its own copy of a generation material. Callers
 * bind input maps and parameters onto the copy, then Generate renders a texture size wide and
 * size/2 high. Dispose destroys only the copied material, not the texture that was produced.
 * ScaledTexture pairs a texture with a UV scale and offset, for sampling on the CPU or for passing
 * to the material.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Meve.Extensions;
using Slipways.General;
using Slipways.Main.Generation.Parameters;
using Slipways.Rendering.Generators;
using UnityEngine;

namespace Slipways.Main.Generation
{
	public class PlanetTextureGenerator : IDisposable
	{
		public PlanetTextureGenerator(Material material, int size, TextureFormat format)
		{
			// Working on a copy keeps map and parameter changes off the shared config material.
			_material = new Material(material);
			_size = size;
			_format = format;
		}

		public PlanetTextureGenerator UseMap(string mapName, Texture inputMap)
		{
			// The property name is an underscore, then CapitalizeFirst of mapName, then "Map".
			var name = "_" + mapName.CapitalizeFirst() + "Map";
			_material.SetTexture(name, inputMap);
			
			return this;
		}

		public PlanetTextureGenerator UseParameter(string name, object value)
		{
			// The object constructor keeps a Vector2 as a Vector2, so SetOn sends it with
			// SetVector.
			return UseParameter(new GenerationParameter(name, value));
		}
		
		public PlanetTextureGenerator UseParameter(GenerationParameter p)
		{
			p.SetOn(_material);
			return this;
		}

		public PlanetTextureGenerator UseParameters(IEnumerable<GenerationParameter> parameterList,
			string withPrefix, bool includePrefixless = true)
		{
			GenerationParameter.SetAll(parameterList, withPrefix, _material, includePrefixless);
			return this;
		}

		public PlanetTextureGenerator UseParameters<T>(IReadOnlyDictionary<T, GenerationParameter> parametersDict,
			string withPrefix, bool includePrefixless = true)
		{
			GenerationParameter.SetAll(parametersDict.Values, withPrefix, _material, includePrefixless);
			return this;
		}

		public PlanetTextureGenerator UseScaledTexture(string mapName, ScaledTexture tex)
		{
			UseMap(mapName, tex.Map);
			// For map "height" these are parameters named "heightScale" and "heightOffset", which
			// go to their own property names through SetOn.
			UseParameter(mapName + "Scale", tex.Scale);
			UseParameter(mapName + "Offset", tex.Offset);
			return this;
		}
		
		public Task<Texture> Generate(bool mipmaps = false, bool linear = true, FilterMode filtering = FilterMode.Bilinear)
		{
			// Height is half the width under integer division: 1024 gives 1024 by 512.
			var tex = TextureGeneration.TextureFromMaterial(
				_size, _size / 2,
				_format, _material,
				mipmaps, linear);
			tex.filterMode = filtering;
			// Rendering finishes before this returns; the task is already completed.
			return Task.FromResult<Texture>(tex);
		}

		private readonly Material _material;
		private readonly int _size;
		private readonly TextureFormat _format;
		
		public void Dispose()
		{
			// Unity defers the destruction until after the current frame update.
			UnityEngine.Object.Destroy(_material);
		}
	}

	public class ScaledTexture
	{
		public Texture2D Map { get; }
		public Vector2 Offset { get; }
		public Vector2 Scale { get; }

		public ScaledTexture(Texture2D map, Vector2 offset, Vector2 scale)
		{
			Map = map;
			Offset = offset;
			Scale = scale;
		}

		public Color SampleAt(Vector2 uv)
		{
			// uv (0.5,0.5) with scale (2,1) and offset (0.1,0) samples (1.1,0.5); how values
			// outside 0–1 are handled follows the texture's wrap mode.
			uv = Vector2.Scale(uv, Scale) + Offset;
			return Map.GetPixelBilinear(uv.x, uv.y);
		}
	}
}
