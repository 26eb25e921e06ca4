/*
 * Switches a node's industry to a new kind and remembers the old kind and level so Revert can
 * restore both. Before making the change, Apply stores a restore point holding the node's trade
 * routes.
 */
using Meve.Worlds;
using Slipways.Main.Commands.Restorations;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.General;
using System;
using System.Collections.Generic;
using static Slipways.Main.Commands.Implicit.ChangeNodeIndustry;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Empires;
using Slipways.Main.Rules;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Commands.Implicit
{
	public class ChangeNodeIndustry : Command
	{
		/// <summary>
		/// KeepLevel carries the old level over to the new kind; without it the new industry starts
		/// at level 0.
		/// </summary>
		[Flags]
		public enum Flags
		{
			None = 0,
			KeepLevel = 1 << 0
		}

		public INode Node { get; }
		public IndustryKind NewKind { get; }
		private IndustryKind OldKind { get; set; }
		private int OldLevel { get; set; }
		private Flags ActiveFlags { get; set; }

		public ChangeNodeIndustry(World world, INode node, IndustryKind newKind, Flags flags = Flags.None) : base(world)
		{
			Node = node;
			NewKind = newKind;
			ActiveFlags = flags;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			RestorePoint = RestorePoint.Create(World).StoreTradeRoutes(Node);
			OldKind = Node.Industry.Kind;
			OldLevel = Node.Industry.Level;
			bool keepLevel = ActiveFlags.HasFlag(Flags.KeepLevel);
			// For example, with an old level of 2, KeepLevel sets the new kind at level 2, while
			// None sets it at 0.
			Node.ChangeIndustry(NewKind, keepLevel ? OldLevel : 0);
			return [Node];
		}

		public override IEnumerable<INode> Revert()
		{
			Node.ChangeIndustry(OldKind, OldLevel);
			return [Node];
		}
	}
}
