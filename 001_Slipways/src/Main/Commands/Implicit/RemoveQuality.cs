/*
 * Detaches a named scripted quality from a node through the QualityRegistry and attaches it again
 * on Revert; both report the node as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Commands.Implicit
{
    public class RemoveQuality : Command
	{
        public INode Node { get; }
        public string Quality { get; }

        public RemoveQuality(World world, INode node, string quality) : base(world)
		{
			Node = node;
			Quality = quality;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			// Removing a quality the node does not have throws, so Revert never attaches a quality
			// that was absent before Apply.
			if(! Node.RelatedList(QualityRegistry.Relations.Exhibits).OfType<ScriptedQuality>().Any(q => q.ScriptExpression == Quality))
				throw new Exception($"Removing a non-existent quality from '{Node}': {Quality}");

			World.Only<QualityRegistry>().Detach(Quality, Node);
			return [Node];
		}

		public override IEnumerable<INode> Revert()
		{
			World.Only<QualityRegistry>().Attach(Quality, Node);
			return [Node];
		}
	}
}
