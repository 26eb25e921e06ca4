/*
 * Builds a planet from a ready-made material instead of generating textures. The material name
 * starts as the planet kind's ID and may be replaced through UseParameters. Generate loads that
 * material from a bundle or from TexturePacks resources, copies it and wraps it as a one-globe
 * GeneratedPlanet.
 */
using Meve.Extensions;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.Modding.API;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Main.Generation.Custom;

/// CustomEngine is a planet generator that uses a material supplied by a mod,
/// in the form of a bundle
public class CustomEngine : IPlanetGenerationEngine
{
	public static readonly string EngineID = "custom";

	public EngineConfig Configuration => _config;

	public CustomEngine(PlanetKind kind)
	{
		_kind = kind;
		// Default material name, which UseParameters may replace before Generate runs.
		_materialName = kind.ID;
	}

	public static IPlanetGenerationEngine Create(ServiceRegistry _, PlanetKind kind)
	{
		return new CustomEngine(kind);
	}

	public void Configure(Dictionary<string, object> configValues)
	{
		_config = new(configValues);
	}

	public PlanetBlending GetBlendingParameters(Material material)
	{
		return null;
	}

	public void UseParameters(IReadOnlyDictionary<string, GenerationParameter> p)
	{
		// A missing or null "materialName" parameter keeps the current name instead of clearing
		// it.
		_materialName = p.GetOr("materialName", null)?.StringValue ?? _materialName;
	}

	public void FixupMaterialAfterCopy(Material original, Material copy)
	{
		// nop
	}

	public Task<GeneratedPlanet> Generate(Vector3 seed)
	{
		// If neither lookup finds the material, this throws KeyNotFoundException. Copying it below
		// keeps later edits off the loaded asset.
		var clientMaterial = G.Assets.FindBundledOrLoadResource<Material>(AssetKind.PlanetMaterial, _materialName, "TexturePacks/" + _materialName);
		if (clientMaterial == null)
		{
			throw new KeyNotFoundException($"Could not find material 'planet_{_materialName}', used for planet kind: {_kind}");
		}
		
		var material = new Material(clientMaterial);
		return Task.FromResult<GeneratedPlanet>(new()
		{
			mainMaterial = material,
			engine = this,
			globeSize = 1,
			data = new GlobesData(this, new() { material = material, size = 1f }),
		});
	}

	/// <summary>
	/// No zoom-specific changes are made; this returns a plain copy of the given material.
	/// </summary>
	public Material ApplyZoomedOverrides(Material original)
	{
		return new(original);
	}

	private PlanetKind _kind;
	private string _materialName;
	private CustomEngineConfig _config;
}
