using System.Collections.Generic;
using Slipways.General;
using Slipways.Main.Empires;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;

namespace Slipways.Main.Commands.Implicit
{
	/// <summary>
	/// Command which represents removing an industry pin from a node with industry. Is only used when
	/// the industry that a pin is removed for is destroyed. Undoing it just adds the pin back. On simple
	/// removal UsePin command is called.
	/// </summary>
	public class RemovePin : Command
	{
        /// <summary>
        /// The pin to restore is kept, since the industry it belongs to is gone when this is
        /// undone.
        /// </summary>
        public INode Node { get; }
        public IndustryKind PinnedIndustry { get; }

        public RemovePin(Meve.Worlds.World world, INode node, IndustryKind pinnedIndustry) : base(world)
		{
			Node = node;
			PinnedIndustry = pinnedIndustry;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;
		public override bool IsQuiet => true;
		/// <summary>
		/// Nothing happens on Apply; the pin is already gone along with its industry, and this
		/// command only lets undo restore it.
		/// </summary>
		public override IEnumerable<INode> Apply()
		{
			return [];
		}

		public override IEnumerable<INode> Revert()
		{
			// The popup is delayed until the whole undo finishes, so the node and its industry are
			// back before the pin is shown.
			World.Only<CommandIssuer>().OnceFullyReverted(() => {
				World.Only<UIMNodePopups>().PinPopup(Node, PinnedIndustry);
			});
			return [];
		}
	}
}
