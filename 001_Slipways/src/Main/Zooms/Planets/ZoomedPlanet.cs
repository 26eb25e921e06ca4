/*
 * Models the zoomed planet and the ship traffic around it. On creation, it builds a closeup model
 * and a ZoomedSlipwayTag for each slipway or shiplane of the planet, registering them as
 * dependents. It also adds a ship spawner per connection, listed twice when the connection is
 * bidirectional and asks for double traffic. For planets with a level of zero or more, it prewarms
 * a batch of ships and then spawns more in real time, at a rate set by level and connection count.
 * Discarding it discards every dependent, including ships that ShipSpawner adds through SubModels.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.General.Timing;
using Slipways.Main.SpecOps;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Zooms.Planets.Views;
using UnityEngine;

namespace Slipways.Main.Zooms.Planets
{
	/// <summary>
	/// The planet in zoom, shown in the closeup view.
	/// </summary>
	[Transient]
	[SpawnsView(typeof(VZoomedPlanet))]
	public class ZoomedPlanet : Element<PlanetZoom>, IRealtimeDependent, IGlobalKeyHandler
	{
		/// <summary>
		/// Indexed by Planet.Level, so levels 0 to 4 have a speed.
		/// </summary>
		private static readonly float[] SpawningSpeeds = new[] { 0.2f, 0.35f, 0.4f, 0.5f, 0.5f };
        
		public Planet Planet { get; }
		/// <summary>
		/// Backed by the HasDependent relation; these models are discarded along with this element.
		/// </summary>
		public IList<IModel> SubModels => RelatedList(Relations.HasDependent);

		private List<ShipSpawner> _spawners = new List<ShipSpawner>();
		private float _spawnDelay;

		public ZoomedPlanet(Planet planet)
		{
			Planet = planet;
		}

		protected override void OnCreate()
		{
			ReflectSlipways();

			// A negative level means no prewarm, and RealtimePassed does nothing for such planets
			// either.
			if (Planet.Level >= 0)
			{
				_spawnDelay = 0.2f;
				DOTween.Sequence().AppendInterval(0.05f).OnComplete(() =>
				{
					// The batch is speed times 60: level 2 with 4 connections gives 0.4 × 4 / 4 =
					// 0.4, so 24 attempts, each still subject to the frequency roll.
					foreach (var _ in Enumerable.Range(0, (int)(SpawningSpeed() * 60f)))
						SpawnShip(prewarm: true);
				});
			}
		}

		private void ReflectSlipways()
		{
			foreach (var slipwayElement in Planet.Connections)
			{
				IConnectionCloseup closeup = CreateCloseupOfTheRightType(slipwayElement, Planet);
				if (closeup == null)
					continue; // unknown kind of connection, don't represent

				World.Add(closeup);
				SubModels.Add(closeup);

				this.AddElement(new ZoomedSlipwayTag(closeup));

				var spawner = new ShipSpawner(this, closeup);
				_spawners.Add(spawner);
				// The second entry doubles this connection's share of SpawnShip's random picks.
				if (spawner.IsBidirectional && spawner.Connection.WantsDoubleTrafficIfBidirectional)
					_spawners.Add(spawner);
			}
		}

		private IConnectionCloseup CreateCloseupOfTheRightType(IConnection conn, INode node)
		{
			if (conn is Slipway slipway)
				return new CloseupGate(slipway, node);

			if (conn is Shiplane shiplane)
				return new CloseupHyperlane(shiplane, node);

			return null;
		}

		/// <summary>
		/// Speed grows with connection count, so a planet with 8 connections spawns twice as often
		/// as one with 4.
		/// </summary>
		private float SpawningSpeed() => SpawningSpeeds[Planet.Level] * Planet.Connections.Count / 4f;

		public void RealtimePassed(float dt)
		{
			if (Planet.Level < 0)
				return;
			
			_spawnDelay -= dt;
			// The loop catches up when one dt covers several intervals; each interval is
			// 0.115–0.135 divided by the speed, about 0.31 seconds at speed 0.4.
			while (_spawnDelay < 0)
			{
				SpawnShip();
				_spawnDelay += Randomness.Float(0.115f, 0.135f) / SpawningSpeed();
			}
		}

		public UIResult Handle(UIEvent evt)
		{
			// With special ops enabled, S spawns a ship on demand, still subject to the frequency
			// roll.
			if (World.Only<UISpecialOps>().IsEnabled)
				if (evt is UIEKeyDown {Key: KeyCode.S})
					SpawnShip();

			return UIResult.Ignored;
		}

		private void SpawnShip(bool prewarm = false)
		{
			// Possible when there's no way to import or export anything from or to this planet:
			if (_spawners.Count == 0)
				return;
			
			ShipSpawner spawner = Randomness.Pick(_spawners);
			// The picked connection's ShipFrequency acts as a probability, so not every attempt
			// produces a ship.
			if (Randomness.WithProbability(spawner.Connection.ShipFrequency))
				spawner.Spawn(prewarm);
		}

		protected override void OnDiscard()
		{
			// Iterates over a copy, so the relation list can change while its models are
			// discarded.
			SubModels.ToArray().ForEach(m => m.Discard());
		}

		public static class Relations
		{
			/// <summary>
			/// One ZoomedPlanet to many dependent models; the two directions are exposed below.
			/// </summary>
			public static readonly RelationPair<ZoomedPlanet, IModel> Dependency =
				new RelationPair<ZoomedPlanet, IModel>(
					typeof(Relations),
					Arity.One,
					"HasDependent",
					Arity.Many,
					"IsDependentOn"
				);

			public static readonly Relation<ZoomedPlanet, IModel> HasDependent = Dependency.LeftToRight;
			public static readonly Relation<IModel, ZoomedPlanet> IsDependentOn = Dependency.RightToLeft;
		}
	}
}
