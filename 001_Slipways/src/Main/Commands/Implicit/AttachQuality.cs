/*
 * Attaches a named scripted quality to a node through the world's QualityRegistry and detaches it
 * again on Revert; both report the node as changed.
 */
using Meve.Worlds;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views;
using Slipways.General;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Slipways.Main.Commands.Implicit
{
	public class AttachQuality : Command
	{
		public INode Node { get; }
		public string Quality { get; }

		public AttachQuality(World world, INode node, string quality) : base(world)
		{
			Node = node;
			Quality = quality;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			// A second attach of the same expression is refused, so the Detach in Revert cannot
			// strip a quality that was already on the node before this command ran.
			if(Node.RelatedList(QualityRegistry.Relations.Exhibits).OfType<ScriptedQuality>().Any(q => q.ScriptExpression == Quality))
				throw new InvalidOperationException($"Trying to attach already existing quality '{Quality}' to {Node}.");

			World.Only<QualityRegistry>().Attach(Quality, Node);
			return [Node];
		}

		public override IEnumerable<INode> Revert()
		{
			World.Only<QualityRegistry>().Detach(Quality, Node);
			return [Node];
		}
	}
}
