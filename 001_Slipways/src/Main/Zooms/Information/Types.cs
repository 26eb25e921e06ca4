using System.Collections.Generic;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Zooms.Information
{
	/// <summary>
	/// A context for showing information about nodes.
	/// </summary>
	public enum NodeInfoContext
	{
		/// <summary>
		/// Chooses which side panel a NodeInfoProvider fills for a node.
		/// </summary>
		LeftPanel, RightPanel
	}

	/// <summary>
	/// A function that provides a list of blocks to show for a node.
	/// </summary>
	public delegate IEnumerable<IUIBlock> NodeInfoProvider(INode node);
}
