/*
 * Pairs two nodes for a preview, with an optional industry kind for each side.
 */
using Slipways.Main.Things.Industries;

namespace Slipways.Main.Things.Nodes.Views {

	public struct PreviewNodePair {

		public INode a;
		public IndustryKind aIndustry;

		public INode b;
		public IndustryKind bIndustry;

		/// <summary>
		/// Chaining to this() leaves both industries null.
		/// </summary>
		public PreviewNodePair(INode a, INode b) : this() {
			this.a = a;
			this.b = b;
		}

		public PreviewNodePair(INode a, IndustryKind aIndustry, INode b, IndustryKind bIndustry) {
			this.a = a;
			this.aIndustry = aIndustry;
			this.b = b;
			this.bIndustry = bIndustry;
		}

	}

}
