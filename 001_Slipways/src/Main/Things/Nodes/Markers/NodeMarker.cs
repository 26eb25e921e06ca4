/*
 * Highlights a node with a circle slightly larger than its view. On initialization it spawns an
 * HVCircleMarker around the node, and it discards that circle when this marker is discarded.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	[Transient]
	public class NodeMarker : Element<INode>
	{
		public INode Node => ParentModel;
		public INodeView NodeView => Node.NodeView;

		public NodeMarkerProps Properties { get; }

		public NodeMarker(NodeMarkerProps properties)
		{
			Properties = properties;
		}

		protected override void OnInitialize()
		{
			var hv = Services.Get<ViewSystem>().SpawnHeadless<HVCircleMarker>();
			// The radius is the node view's ObjectRadius plus 0.5, so 2 becomes 2.5. The position
			// is read only once, so the circle does not follow later moves.
			hv.Setup(new HVCircleMarker.Settings
			{
				At = Node.Position,
				Material = "node_marker",
				Radius = NodeView.ObjectRadius + 0.5f,
				TransitionTime = 0.35f
			});
			ListenTo(Model.Events.AfterDiscarded, () => hv.Discard(), this);
		}
	}
}
