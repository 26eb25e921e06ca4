/*
 * Turns a planet kind into a generated planet. On initialize it reads the EngineSpec components,
 * finds each engine class by name, binds its static Create method, reads its EngineID field, and
 * registers the factory and the spec. Generate creates one engine per kind on demand, splits off
 * engine-independent parameters, then seeds and runs the engine and caches the result. Once a kind
 * has as many cached planets as the limit derived from GPU memory, later calls return a random
 * cached planet instead of generating a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Meve.Collections;
using Meve.Randomizing;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.Data;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Slipways.Main.Generation
{
	public class PlanetGenerationService : MonoBehaviourService
	{
		public GameObject engines;

		public DVGenerationSupport generationSupport;

		public override void OnInitialize()
		{
			_limitPerKind = CalculateGPUMemoryLimit();

			var specs = engines.GetComponents<EngineSpec>();
			for (var i = 0; i < specs.Length; i++)
			{
				var spec = specs[i];
				// className must be the full type name, including the namespace, of a type in this
				// assembly.
				var type = typeof(PlanetGenerationService).Assembly.GetType(spec.className);
				if (type == null)
				{
					throw new InvalidOperationException($"Unknown engine class: {spec.className}.");
				}

				// Binds a static method named Create with the EngineFactory signature;
				// CreateDelegate throws if none exists.
				EngineFactory engine = (EngineFactory) Delegate.CreateDelegate(typeof(EngineFactory), type, "Create");
				// If the type has no public static EngineID field, the ?. yields null and the next
				// check throws.
				var id = type.GetField("EngineID", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
					?.GetValue(null).ToString();
				if (id == null)
				{
					throw new InvalidOperationException($"Engine class {type} does not have an 'EngineID' property.");
				}
				RegisterEngine(id, engine, spec);
			}
		}

		private int CalculateGPUMemoryLimit()
		{
			var mem = SystemInfo.graphicsMemorySize;
			// graphicsMemorySize is in megabytes and the division is integer: 4096 gives 3196/60 =
			// 53, 1024 gives 2, and anything under 1020 falls below 2 and is clamped to 2.
			var limit = (mem - 900) / 60;
			limit = Math.Max(2, limit);
			Debug.Log($"GPU mem: {mem}, planet variant limit: {limit}");
			return limit;
		}

		public delegate IPlanetGenerationEngine EngineFactory(ServiceRegistry services, PlanetKind kind);

		private void RegisterEngine(string name, EngineFactory engine, EngineSpec spec)
		{
			if (spec != null)
			{
				// A registration without a spec keeps any earlier spec; the factory is always
				// replaced, so for a duplicate name the last one wins.
				_specs[name] = spec;
			}
			
			_factories[name] = engine;
		}

		private IPlanetGenerationEngine MakeEngine(PlanetKind kind)
		{
			var name = kind.GenerationEngine;
			if (!_factories.ContainsKey(name))
			{
				throw new ArgumentException($"Planet kind {kind} requested generation engine '{name}', which is unknown.");
			}
			// ExtractConfig then needs a spec under the same name; engines registered from
			// OnInitialize always have one.
			var engine = _factories[name](Services, kind);
			
			engine.Configure(ExtractConfig(name));
			return engine;
		}

		private Dictionary<string, object> ExtractConfig(string engineName)
		{
			return _specs[engineName].parameters.ToDictionary(cv => cv.name, cv => (object) cv.value);
		}

		public async Task<GeneratedPlanet> Generate(PlanetKind kind, Vector3? seed = null)
		{
			// If this many are cached we go into "limited mode". We simply return one of those elements picked
			// at random.
			lock (_previouslyGenerated)
			{
				// With no cached planets the lookup gives null, null >= limit is false, and
				// generation goes ahead.
				if (_previouslyGenerated.GetValues(kind, required: false)?.Count >= _limitPerKind)
				{
					return _previouslyGenerated[kind].Pick();
				}
			}
			
			// MakeEngine is passed as the factory for kinds not yet present, so each kind gets one
			// engine that is reused on every call.
			_engines ??= new DefaultDict<PlanetKind, IPlanetGenerationEngine>(MakeEngine);

			var engine = _engines[kind];
			// Created fresh on each call, so globeSize falls back to 1 unless the kind provides
			// it.
			var independent = new EngineIndependentParameters();
			var parameters = independent.ConsumeParameters(kind.Parameters);
			// Runs on every call because the engine for a kind is shared between calls.
			engine.UseParameters(parameters);

			// Without a seed, a random point within radius 20 is used and stored on the planet so
			// the planet can be reproduced.
			var actualSeed = seed ?? Random.insideUnitSphere * 20;
			var planet = await engine.Generate(actualSeed);
			planet.seed = actualSeed;
			planet.kind = kind;
			// Runs after the engine, so the consumed globe size replaces the size of 1 that the
			// engines set.
			planet = independent.ApplyTo(planet);

			lock (_previouslyGenerated)
			{
				_previouslyGenerated.Add(kind, planet);
			}
			return planet;
		}

		private Dictionary<string, EngineSpec> _specs = new Dictionary<string, EngineSpec>();

		private readonly Dictionary<string, EngineFactory> _factories = new Dictionary<string, EngineFactory>();
		private readonly MultiMap<PlanetKind, GeneratedPlanet> _previouslyGenerated = new MultiMap<PlanetKind, GeneratedPlanet>();
		private DefaultDict<PlanetKind, IPlanetGenerationEngine> _engines;
		private int _limitPerKind;
	}
}
