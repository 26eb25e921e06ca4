/*
 * Model that keeps the seed for the nebula skybox and regenerates it through NebulaGenerator. On
 * creation it takes the game seed, and on restore it reuses the saved seed. In both cases a
 * coroutine waits until World exists and has UserSettings before generating.
 */
using System.Collections;
using UnityEngine;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Timing;
using Slipways.General.UserConfiguration;
using Slipways.Rendering.Nebulas;
using Slipways.Toplevel.Governing;

namespace Slipways.Main.Things.Nebulas
{
	public class NebulaBackground : Model
	{
		[Saved]
		public long Seed { get; private set; }

		public bool GeneratedOnce { get; private set; }

		protected override void OnCreate () {
			CoroutineHost.Run (() => CoGenerateOnceSettingsAvailable (() => GenerateForGameSeed ()));
		}

		protected override void OnRestore () {
			CoroutineHost.Run (() => CoGenerateOnceSettingsAvailable (() => Refresh (forced: true)));
		}

		IEnumerable CoGenerateOnceSettingsAvailable (System.Action action) {
			while (World?.Any <UserSettings> () == null) {
				yield return null;
			}

			action ();
		}

		public IAwaiter GenerateForGameSeed () {
			Seed = World.Only <IGameGovernor> ().GameSeed;
			return Refresh (forced: true);
		}

		public IAwaiter GenerateNewRandom () {
			// Seed is replaced even when the unforced refresh below then skips generation.
			Seed = Random.Range (0, int.MaxValue);
			return Refresh ();
		}

		public IAwaiter Refresh (bool forced = false) {
			// Unforced refreshes do nothing until one generation has completed. GeneratedOnce is
			// not saved, so after a restore it stays false until the forced refresh finishes. The
			// returned awaiter is built with null.
			if (!GeneratedOnce && !forced) {
				return World.Add (new GameObjectAwaiter (null));
			}

			var tex = (Texture2DArray) RenderSettings.skybox.GetTexture ("_NebulaMaps");
			var awaiter = Services.Get <NebulaGenerator> ().GenerateInCoroutineAndWait (World, Seed);
			awaiter.OnComplete (() => { GeneratedOnce = true;});
			G.Collector.Collect (tex, 300);

			return awaiter;
		}
	}
}
