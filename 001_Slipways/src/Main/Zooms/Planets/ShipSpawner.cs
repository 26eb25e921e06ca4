using Meve.Randomizing;
using Meve.Worlds.Models;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Zooms.Planets
{
	/// <summary>
	/// A spawner of guided ships associated with a particular connection.
	/// If the connection is bidirectional and wants double the traffic in this case,
	/// the spawner is registered twice.
	/// </summary>
	public class ShipSpawner
	{
		private ZoomedPlanet _owner;
		private IConnectionCloseup _connection;
		private bool _hasArrivals, _hasDepartures;

		public ShipSpawner(ZoomedPlanet owner, IConnectionCloseup connection)
		{
			_owner = owner;
			_connection = connection;
			_hasArrivals = connection.Connection.HasInboundTraffic(owner.Planet);
			_hasDepartures = connection.Connection.HasOutboundTraffic(owner.Planet);
		}


		/// <summary>
		/// True only when goods move both ways on this connection from this planet's side.
		/// </summary>
		public bool IsBidirectional => _hasArrivals && _hasDepartures;

		public IConnectionCloseup Connection => _connection;

		public void Spawn(bool prewarmed = false)
		{
			// A connection with no traffic either way never spawns ships.
			if (!_hasArrivals && !_hasDepartures)
				return;

			// Direction is fixed by the traffic: departures only means flipped, arrivals only
			// means not, and both gives an even coin toss.
			bool isFlippingBacks =
				_hasArrivals && _hasDepartures
					? Randomness.WithProbability(0.5f)
					: _hasDepartures;

			var ship = new CloseupShip();
			_owner.World.Add(ship);
			// The ship is added as a sub-model so it is discarded with the zoomed planet.
			_owner.SubModels.Add(ship);

			ship.PlanRoute(_connection, isFlippingBacks, prewarmed);
		}
	}
}
