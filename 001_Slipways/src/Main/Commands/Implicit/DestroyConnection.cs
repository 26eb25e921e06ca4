using System.IO;
using System.Linq;
using Slipways.General;
using Meve.Worlds;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Commands.Restorations;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Routes;
using System.Collections.Generic;

namespace Slipways.Main.Commands.Implicit
{
	/// <summary>
	/// Removes a connection together with every trade route that runs over it.
	/// </summary>
	public class DestroyConnection : Command
	{
		public IConnection Connection { get; }

		HashSet<INode> _affectedNodes;

		public DestroyConnection(World world, IConnection connection) : base(world)
		{
			Connection = connection;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			// Discarding connections can destroy routes, so we prepare for that...
			var routes = Connection.Routes.ToList();
			RestorePoint = RestorePoint.Create(World).StoreTradeRoutes(routes).StoreLifetimeQualities("connection", Connection);

			// NOTE: The explicit `BuildConnection` may need the same references stored to be replaced
			//		 with updated data; we can't easily couple their restore points so we use the
			//		 world's command issuer state to handle that.

			_affectedNodes = [
				.. routes.Select(d => d.Producer),
				.. routes.Select(d => d.Consumer)
			];

			routes.ForEach(dr => {
				// Routes are discarded before their connection so none is left pointing at a
				// discarded connection.
				dr.Discard();
			});
			Connection.Discard();

			return _affectedNodes;
		}

		public override IEnumerable<INode> Revert()
		{
			// Connection() ctor takes care of fixing other references to old connection instance.
			var newInstance = Connection.Recreate();
			World.Add(newInstance);
			RestorePoint.SetCorrespondingObject("connection", newInstance);

			foreach(var bc in World.Only<CommandIssuer>().RecordedCommands.OfType<BuildConnection>()) {
				bc.FixUpConnectionInstance(Connection, newInstance);
			}

			return _affectedNodes;
		}
	}
}
