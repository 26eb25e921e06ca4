/*
 * Keeps a small pool of pre-generated planets for each planet kind. MakeProgress is meant to be
 * called repeatedly and starts at most one background generation per call. Next either hands out a
 * ready planet at once or registers a waiter. A finished generation goes to a waiter of that kind
 * if one exists, otherwise into the ready pool. Next never starts work itself, so a waiter is only
 * served once MakeProgress launches a generation for that kind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Meve.Collections;
using Meve.Worlds.Models;
using Slipways.Main.Things.Planets;
using UnityEngine;

namespace Slipways.Main.Generation;

public class GenerationQueue : Model
{
	/// <summary>
	/// Target for ready plus running planets per kind; at 1, a kind is refilled only after its
	/// spare is taken and nothing is in flight.
	/// </summary>
	private const int Spares = 1;
	private List<PlanetKind> _allKinds;
	
	private MultiMap<PlanetKind, GeneratedPlanet> _ready = new();
	private MultiMap<PlanetKind, Task<GeneratedPlanet>> _running = new();
	private MultiMap<PlanetKind, TaskCompletionSource<GeneratedPlanet>> _waits = new();

	protected override void OnInitialize()
	{
		_allKinds = PlanetKind.All.Values.ToList();
    }

	/// <summary>
	/// Bypasses the pool: a fresh generation for this seed that is counted in neither ready nor
	/// running.
	/// </summary>
	public Task<GeneratedPlanet> WithSpecificSeed(PlanetKind kind, Vector3 seed)
	{
		return Services.Get<PlanetGenerationService>().Generate(kind, seed);
	}

	public Task<GeneratedPlanet> Next(PlanetKind kind)
	{
		var list = _ready.GetValues(kind, false);
		if (list != null && list.Count > 0)
		{
			var next = list.First();
			_ready.Remove(kind, next);
			return Task.FromResult(next);
		}
		else
		{
			var completion = new TaskCompletionSource<GeneratedPlanet>();
			_waits.Add(kind, completion);
			return completion.Task;
		}
	}

	public void MakeProgress()
	{
		foreach (var kind in _allKinds)
		{
			var ro = _ready.GetValues(kind, false);
			int c = ro?.Count ?? 0;

			var rn = _running.GetValues(kind, false);
			int r = rn?.Count ?? 0;
			
			if (c + r < Spares)
			{
				Generate(kind);
				// Stops after the first kind that needs one, so each call starts a single
				// generation across all kinds.
				break;
			}
		}
	}

	private async void Generate(PlanetKind kind)
	{
		var generationTask = Services.Get<PlanetGenerationService>().Generate(kind);
		// Registered before awaiting so MakeProgress counts it and does not start a duplicate for
		// this kind.
		_running.Add(kind, generationTask);
		var next = await generationTask;
		_running.Remove(kind, generationTask);
      var waitList = _waits.GetValues(kind, false);
			if (waitList != null && waitList.Count > 0)
			{
				var waitTask = waitList.First();
				_waits.Remove(kind, waitTask);
				waitTask.SetResult(next);
			}
			else
			{
				_ready.Add(kind, next);
			}
	}
}
