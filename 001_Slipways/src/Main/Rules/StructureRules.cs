/*
 * Exposes two connectivity rules for relay structures that differ only in the channel they report,
 * 0 or 1. Both refuse a new connection once the node's connection count reaches the relay.limit
 * constant.
 */
using Slipways.General.Localizations;
using Slipways.Main.Scripts.Attributes;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Rules
{
	public static class StructureRules
	{
		[Expose]
		public static NodeConnectivity ConnectivityRelay(INode node, INode other) => RelayConnectivityOnChannel(node, 0);
		[Expose]
		public static NodeConnectivity ConnectivitySubRelay(INode node, INode other) => RelayConnectivityOnChannel(node, 1);

		private static NodeConnectivity RelayConnectivityOnChannel(INode node, int channel)
		{
            var world = node.World;
            var relayLimit = world.Only<ConstantRegistry>().Int("relay.limit");

			// Don't allow connections if there are too many
			if (node.Connections.Count >= relayLimit)
			{
				// With a limit of 3, a node already holding 3 connections is rejected, while one
				// holding 2 still accepts.
				return NodeConnectivity.Rejects(Localization.LS("structure.relay.too_many_connections", "too many connections"), channel);
			}

			return NodeConnectivity.Accepts(channel);
		}
    }
}
