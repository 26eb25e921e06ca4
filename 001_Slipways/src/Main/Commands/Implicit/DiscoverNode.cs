/*
 * Reveals a potential on the map. BeforeSignalRevealed fires first, and AfterNodeDiscovered fires
 * only if a node appears, which is then yielded. Revert discards any revealed node and adds a new
 * Potential built from the saved signal.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Technologies;

namespace Slipways.Main.Commands.Implicit
{
    public class DiscoverNode : Command
	{
		private Potential _potential;
		private MapSignal _signal;
		private INode _node;

        public DiscoverNode(World world, Potential potential, ICommand parentCommand = null) : base(world)
		{
			_potential = potential;
			ParentCommand = parentCommand;
		}

		public override bool IsEmergencyReversible => true;
		public override bool IsReversible => false; // Undone implicitly!
		public override bool IsImplicit => true;

        /// <summary>
        /// Apply is an iterator, so none of this runs, not even the first trigger, until the caller
        /// enumerates the result.
        /// </summary>
        public override IEnumerable<INode> Apply()
		{
			World.Only<Triggering>().Activate(Trigger.BeforeSignalRevealed, [
				"potential", _potential, "signal", _potential.Signal
			]);

			// The signal is saved before Reveal so Revert can rebuild the potential from it.
			_signal = _potential.Signal;
			INode node = _potential.Reveal();
			if(node != null) {
				_node = node;
				World.Only<Triggering>().Activate(Trigger.AfterNodeDiscovered, ["potential", _potential, "signal", _potential.Signal, "node", node]);
				yield return node;
			}
		}

		public override IEnumerable<INode> Revert()
		{
			_node?.Discard();
			World.Add<Potential>(new Potential(_signal));
			yield break;
		}
    }
}
