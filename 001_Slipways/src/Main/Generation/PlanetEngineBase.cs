/*
 * Shared base for configurable planet engines. Configure builds the engine-specific config from
 * raw values and clones its materials for this kind. UseParameters merges the subclass's string
 * defaults with the parameters passed by the caller. Blending, fixup and zoomed overrides are
 * delegated to the config and to PlanetEngines. Subclasses implement Generate and read _config and
 * _parameters, so Configure and UseParameters must both run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.Main.Generation
{
	public abstract class PlanetEngineBase<TConfig> : IPlanetGenerationEngine
		where TConfig : EngineConfig
	{
		protected PlanetEngineBase(PlanetKind kind)
		{
			_kind = kind;
		}

		public EngineConfig Configuration => _config;

		public virtual void Configure(Dictionary<string, object> configValues)
		{
			// TConfig needs a public constructor that accepts the dictionary; otherwise Activator
			// throws MissingMethodException.
			_config = (TConfig) Activator.CreateInstance(typeof(TConfig), configValues);
			_config.CloneMaterials(_kind.ID);
		}

		public void UseParameters(IReadOnlyDictionary<string, GenerationParameter> parameters)
		{
			// Defaults are rebuilt on each call, so parameters from an earlier call don't carry
			// over. Caller values replace defaults with the same name: a default seaLevel "1" and
			// a caller seaLevel 0.5 give 0.5.
			_parameters = DefaultParameters.Select(kvp => new GenerationParameter(kvp.Key, kvp.Value)).ToDictionary(param => param.Name);
			foreach (var param in parameters.Values)
			{
				_parameters[param.Name] = param;
			}
		}

		public PlanetBlending GetBlendingParameters(Material material)
		{
			return Configuration.BlendingConfig(material);
		}

		public void FixupMaterialAfterCopy(Material original, Material copy)
		{
			PlanetEngines.CommonFixup(original, copy, this);
		}

		public Material ApplyZoomedOverrides(Material original)
		{
			return PlanetEngines.ApplyZoomedOverrides(original, this);
		}

		public abstract Task<GeneratedPlanet> Generate(Vector3 seed);
		public abstract Dictionary<string, string> DefaultParameters { get; }

		protected PlanetKind _kind;
		protected TConfig _config;

		/// <summary>
		/// Null until UseParameters has run.
		/// </summary>
		protected Dictionary<string, GenerationParameter> _parameters;
	}
}
