/*
 * Changes nothing; its single node is listed as changed only on Revert, while Apply lists no
 * nodes.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
	public class BackwardNodeChange : Command
	{
		public INode[] _nodes;
		public BackwardNodeChange(World world, INode node) : base(world)
		{
			_nodes = [node];
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			return [];
		}

		public override IEnumerable<INode> Revert()
		{
			return _nodes;
		}
	}
}
