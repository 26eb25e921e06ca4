/*
 * Unlocks a technology kind from an event source and runs the same invent steps as InventTech,
 * reporting every node as changed. Revert reverses those steps. It forgets the tech only if its
 * status before Apply was Unknown, so a tech that was already known stays known.
 */
using System.Collections.Generic;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
    public class GrantTech : Command
	{
		// Use fresh instances of kind to distinguish parameter cases (e.g. Sloop 1 vs Sloop 2)!
        public TechKind Kind { get; }

		TechStatus _previousStatus;
		KnownTech _tech;

        public GrantTech(Meve.Worlds.World world, TechKind kind) : base(world)
		{
			Kind = kind;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			TechSystem sys = World.Only<TechSystem>();
			_previousStatus = sys.Status(Kind);
			_tech = World.Only<TechSystem>().Unlock(Kind, UnlockSource.FromEvent(), false);

			InventTech.PerformInventSteps(World, _tech);
			
			return World.All<INode>();
		}

		public override IEnumerable<INode> Revert()
		{
			TechSystem sys = World.Only<TechSystem>();
			InventTech.ReverseInventSteps(World, _tech);

			if(_previousStatus == TechStatus.Unknown) {
				sys.Forget(_tech);
			}
			return World.All<INode>();
		}
    }
}
