/*
 * One node's influence on another, with the nodes, type and sentiment fixed at construction.
 * Offset and the input and output tags are settable afterwards, for example through object
 * initializers.
 */
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.GameActions {
	public class NodeInfluence {
		public INode InfluencedNode { get; }
		public INode InfluencingNode { get; }

		public InfluenceType Type { get; }

		public InfluenceSentiment Sentiment { get; }

		public float Offset { get; set; } = 0f;

		public string InputTag { get; set; } = null;
		public string OutputTag { get; set; } = null;

		public NodeInfluence(INode influencedNode, INode influencingNode, InfluenceType type, InfluenceSentiment sentiment) {
			InfluencedNode = influencedNode;
			InfluencingNode = influencingNode;
			Type = type;
			Sentiment = sentiment;
		}
	}
}
