/*
 * Describes how a node responds to connection attempts. It holds a status, a message that only
 * Rejects sets, and a slipway channel that defaults to 0. Ignores leaves both the message and the
 * channel at their defaults.
 */
using Slipways.General.Localizations;

namespace Slipways.Main.Things.Nodes {

	public struct NodeConnectivity {

		public ConnectivityStatus status;
		public LocalizedString rejectionMessage;
		public int slipwayChannel;

		public static NodeConnectivity Accepts(int channel = 0) {
			return new NodeConnectivity {
				status = ConnectivityStatus.AcceptsConnections,
				slipwayChannel = channel
			};
		}

		public static NodeConnectivity Rejects(LocalizedString message, int channel = 0) {
			return new NodeConnectivity {
				status = ConnectivityStatus.RejectsConnections,
				rejectionMessage = message,
				slipwayChannel = channel
			};
		}

		public static NodeConnectivity Ignores() {
			return new NodeConnectivity {
				status = ConnectivityStatus.IgnoresConnections
			};
		}

		public override string ToString() {
			if(status == ConnectivityStatus.RejectsConnections) {
				return $"Rejects({rejectionMessage}) @ {slipwayChannel}";
			}
			if(status == ConnectivityStatus.IgnoresConnections) {
				return "Ignores";
			}
			if(status == ConnectivityStatus.AcceptsConnections) {
				return $"Accepts @ {slipwayChannel}";
			}
			// Reached only for status values other than the three checked above. It prints the raw
			// status name with the message and the channel.
			return $"{status}({rejectionMessage}) @ {slipwayChannel}";
		}
	}

}
