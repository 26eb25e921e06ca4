/*
 * Turns a map signal into a potential added to the world, as a quiet, implicit, undoable command
 * linked to a parent command. Apply calls the signal script's optional beforeBecomesPotential and
 * afterBecomesPotential hooks around World.Add and keeps the added potential. Revert asks the map
 * to hide that potential. Neither method reports changed nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Potentials;

namespace Slipways.Main.Commands.Implicit
{
    public class ShowSignal : Command
    {
        private MapSignal Signal { get; }

        private Potential AddedPotential { get; set; }

        public ShowSignal(World world, MapSignal signal, ICommand parentCommand)
            : base(world)
        {
            Signal = signal;
            ParentCommand = parentCommand;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => true;
        public override bool IsQuiet => true;

        public override IEnumerable<INode> Apply()
        {
            Signal.ScriptObject?.beforeBecomesPotential?.Invoke(Signal);
            // The potential returned by World.Add is kept so that Revert hides that exact
            // instance.
            AddedPotential = World.Add(new Potential(Signal));
            // The after-hook receives both the signal and the new potential.
            Signal.ScriptObject?.afterBecomesPotential?.Invoke(Signal, AddedPotential);
            
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            World.Only<Map>().HideSignal(AddedPotential);
            return Enumerable.Empty<INode>();
        }
    }
}
