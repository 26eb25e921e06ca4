/*
 * Places a connection of a given kind between two nodes as an undoable player command, then
 * reports both endpoints as changed. Apply first re-targets any discarded endpoint to the nearest
 * node still in the world. It then builds the connection through the kind, adds it to the world
 * and fires the connection-built trigger with the planned connection attached. Revert discards the
 * stored connection, and FixUpConnectionInstance lets other code swap that stored instance so a
 * later Revert discards the replacement. CommandString orders the two node identifiers, so
 * building in either direction yields the same string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Localizations;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands.Explicit
{
    public class BuildConnection : Command
    {
        public INode From { get; set; }

        public INode To { get; set; }

        public IConnectionKind Kind { get; set; }

        public CompoundCost Cost { get; set; }

        public PlannedConnection Planned { get; set; }

        public int MaterialIndex { get; set; }

        private IConnection _built;

        /// <summary>
        /// This constructor leaves To and Cost unassigned. Both must be set before Costs or Apply
        /// runs, because Costs reads Cost.Costs and Apply reads To.Position.
        /// </summary>
        public BuildConnection(World world, INode from, IConnectionKind kind, PlannedConnection pc)
            : base(world)
        {
            From = from;
            Kind = kind;
            Planned = pc;
        }

        /// <summary>
        /// Connections made through this constructor start out free.
        /// </summary>
        public BuildConnection(World world, INode from, INode to, IConnectionKind kind)
            : base(world)
        {
            From = from;
            To = to;
            Kind = kind;
            Cost = CompoundCost.Free();
        }

        public override IEnumerable<ISingleCost> Costs()
        {
            return Cost.Costs;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;

        /// <summary>
        /// Apply is an iterator, so nothing below runs, and nothing is built, until the returned
        /// sequence is enumerated.
        /// </summary>
        public override IEnumerable<INode> Apply()
        {
            // A discarded endpoint is replaced by whichever node in the world lies closest to the
            // old endpoint's position. This way the command still connects live nodes when it runs
            // again.
            if (From.WasDiscarded)
            {
                From = World.All<INode>().MinBy(n => Vector2.Distance(From.Position, n.Position));
            }

            if (To.WasDiscarded)
            {
                To = World.All<INode>().MinBy(n => Vector2.Distance(To.Position, n.Position));
            }

            // The midpoint of the two endpoints, for example (0,0) and (4,2) give (2,1).
            RelevantLocation = (From.Position + To.Position) * 0.5f;
            
            _built = Kind.Build(From, To);

            // An index of zero writes no material_offset entry, so the key only exists for nonzero
            // indices.
            if (MaterialIndex != 0)
            {
                _built.CustomData.Set("material_offset", MaterialIndex);
            }

            World.Add(_built);

            // The trigger fires after World.Add, so listeners see the connection already in the
            // world. Planned is null when the free constructor was used.
            World.Only<Triggering>().Activate(Trigger.ConnectionBuilt,
                "connection", _built,
                "planned", Planned);

            yield return _built.From;
            yield return _built.To;
        }

        public override IEnumerable<INode> Revert()
        {
            // The endpoints are read before Discard so they can still be reported as changed.
            var from = _built.From;
            var to = _built.To;
            _built.Discard();

            yield return from;
            yield return to;
        }

        public void FixUpConnectionInstance(IConnection old, IConnection replacement)
        {
            // The match is by reference, so only the exact instance built here is replaced.
            if (ReferenceEquals(_built, old))
            {
                _built = replacement;
            }
        }

        public override string CommandString
        {
            get
            {
                // Sort by string comparison
                var fromId = From.NodeIdentifier;
                var toId = To.NodeIdentifier;
                // Ordinal comparison makes the string independent of build direction. For ids "b"
                // and "a", both orders give "connect/a/b".
                if (string.Compare(fromId, toId, StringComparison.Ordinal) < 0)
                {
                    return "connect/" + fromId + "/" + toId;
                }

                // Flip only for string compare
                return "connect/" + toId + "/" + fromId;
            }
        }


        public override LocalizedString UndoDescription => Localization.LS("ui.command.build_connection");
    }
}
