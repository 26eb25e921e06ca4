using System.Linq;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes.Views;

namespace Slipways.Main.Things.Nodes.Views {
	/// <summary>
	/// Preview sources for showing alternative connections.
	/// </summary>
	public static class AltPreviewSources {

		/// <summary>
		/// All alt-preview options showing successful <see cref="ConnectionKinds.Slipway"/> connections from the given node.
		/// </summary>
		public static AltPreviewSource AllOptionsFrom(INode node) {
			var kind = node.World.Only<ConnectionKinds>().Slipway;
			// Options are computed each time the source is queried, not when it is made, so they
			// follow the current map.
			return new AltPreviewSource(() => {
				return ConnectionKinds.DeterminePossibleConnections(kind, node)
					.Select(other => new PreviewNodePair(node, other));
			});
		}

	}

}
