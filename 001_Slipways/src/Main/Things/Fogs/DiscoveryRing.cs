using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.States;
using UnityEngine;

namespace Slipways.Main.Things.Fogs
{
		/// <summary>
		/// A ring that signals a fog removal. Usually goes alongside a fog remover for that reason.
		/// </summary>
		[Transient]
		[SpawnsView(typeof(VDiscoveryRing), fromPersistence:true)]
		public class DiscoveryRing : Model, IStateSource
		{
				public Vector2 Position { get; }
				public float MaxRadius { get; }
				/// <summary>
				/// Written each frame by the discovery tween; the view eases toward it.
				/// </summary>
				public float CurrentRadius { get; set; }

				public DiscoveryRing(Vector2 position, float maxRadius)
				{
						Position = position;
						MaxRadius = maxRadius;
						CurrentRadius = 0f;
				}

				public GameStateOverrides? DesiredGameState()
				{
						// Blocks saving while the ring exists, so a save never captures a half-run
						// reveal.
						return GameStateOverrides.Make(GameStatePriority.Decoration).BlockSaving();
				}
		}
}
