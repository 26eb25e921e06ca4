/*
 * Changes nothing; its single node is listed as changed only on Apply, while Revert lists no
 * nodes.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
	public class ForwardNodeChange : Command
	{
		public INode[] _nodes;
		public ForwardNodeChange(World world, INode node) : base(world)
		{
			_nodes = [node];
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			return _nodes;
		}

		public override IEnumerable<INode> Revert()
		{
			return [];
		}
	}
}
