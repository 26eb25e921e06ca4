/*
 * Sends a probe from a node to a map position, revealing a fixed set of potentials. The cost, cash
 * plus time from the constant registry, is computed once when the command is built. Apply adds a
 * Probe to the world. There is no ordinary undo, only emergency reversal, and Revert changes
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.Main.Costs;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Probes;
using UnityEngine;

namespace Slipways.Main.Commands.Explicit
{
    public class LaunchProbe : Command
    {
        public INode From { get; set; }
        public Vector2 To { get; set; }
        public float ScanRadius { get; set; }
        public IReadOnlyCollection<Potential> RevealedPotentials { get; set; }

        private ISingleCost[] _costs;

        public LaunchProbe(World world, INode from, Vector2 to, float scanRadius, 
            IEnumerable<Potential> revealedPotentials) : base(world)
        {
            From = from;
            To = to;
            ScanRadius = scanRadius;
            // Copied to an array, so later changes to the source sequence do not alter what the
            // probe reveals.
            RevealedPotentials = revealedPotentials.ToArray();

            var ireg = world.Only<ConstantRegistry>();
            // Cash comes from the int constant probe.cost.$ and time from probe.cost.time. The
            // values in effect at construction are kept.
            var cost = new CompoundCost(
                ResourceCost.Cash(ireg.Int("probe.cost.$")),
                ireg.Time("probe.cost.time")
            );
            _costs = cost.Costs;
        }

        public override bool IsReversible => false;
        public override bool IsEmergencyReversible => true;
        public override bool IsImplicit => false;

        public override IEnumerable<ISingleCost> Costs() {
            return _costs;
        }

        /// <summary>
        /// Apply is an iterator, so RelevantLocation is set and the probe added only when the
        /// caller enumerates the result. It yields no nodes.
        /// </summary>
        public override IEnumerable<INode> Apply()
        {
            RelevantLocation = From.NodeView.Center;
            World.Add(new Probe(this, From.NodeView.Center, To, ScanRadius, 
                RevealedPotentials));
            yield break;
        }

        public override IEnumerable<INode> Revert()
        {
            // Not a thing.
            yield break;
        }

        /// <summary>
        /// The target is written through PositionHash rather than raw coordinates, followed by the
        /// radius in float formatting.
        /// </summary>
        public override string CommandString
            => $"probe/{From.NodeIdentifier}/{Positioned.PositionHash(To)}"
                + $"/{ScanRadius}";

        public override General.Localizations.LocalizedString UndoDescription => 
            Localization.LS("ui.command.launch_probe");
    }
}
