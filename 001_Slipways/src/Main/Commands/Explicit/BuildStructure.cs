/*
 * Builds a structure kind at a map position as an undoable command. The cost is taken from the
 * kind at construction and can be replaced through UpdateCost. When the kind is a limited unlock,
 * cash entries are dropped from that cost and Apply issues a UseUpLimited command to spend one
 * use. Apply keeps the nodes the kind creates, marks the structures among them as built and fires
 * the structure-built trigger. Revert discards those same nodes and rebuilds fog of war.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Structures;
using Slipways.Main.Unlocks;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Commands.Explicit
{
    public class BuildStructure : Command
    {
        public Vector2 Position { get; set; }

        public float Rotation { get; set; }

        public StructureKind Kind { get; }

        private CompoundCost _cost;

        private IList<INode> _createdNodes;

        /// <summary>
        /// This needs Apply to have run, since _createdNodes is only set there. It returns null
        /// unless exactly one node was created and that node is a Structure.
        /// </summary>
        public Structure BuiltStructure
        {
            get
            {
                if (_createdNodes.Count == 1 && _createdNodes[0] is Structure structure)
                {
                    return structure;
                }

                return null;
            }
        }

        public BuildStructure(World world, Vector2 position, StructureKind kind)
            : base(world)
        {
            Position = position;
            Kind = kind;
            // The cost is a snapshot taken now; later changes to the kind's cost reach this
            // command only through UpdateCost.
            _cost = kind.CurrentCost(world);
        }

        public void UpdateCost(CompoundCost newCost)
        {
            _cost = newCost;
        }

        public override IEnumerable<ISingleCost> Costs()
        {
            // For a limited structure, a cost of cash plus an item becomes just the item; every
            // non-cash entry is kept.
            if (World.Only<LimitedUnlocks>().IsPresent(Kind.TypedID))
            {
                // limited structures do not need to pay in cash, we just need the items
                return _cost.Costs.Where(c => !(c is ResourceCost rc && rc.Resource == Resource.Cash));
            }

            return _cost.Costs;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;

        public override IEnumerable<INode> Apply()
        {
            RelevantLocation = Position;
            // The command passes itself in, so the kind can reach it while creating nodes.
            var nodes = Kind.BuildAt(this, World, Position, Rotation);
            _createdNodes = nodes;

            nodes.OfType<Structure>().ForEach(s => s.WasBuilt = true);

            // The limited-unlock check runs after the nodes exist, and the use is spent through a
            // separate command sent via the command issuer.
            if (World.Only<LimitedUnlocks>().IsPresent(Kind.TypedID))
            {
                World.Only<CommandIssuer>().Issue(new UseUpLimited(World, Kind.TypedID));
            }

            // The trigger is skipped when nothing was created. Its "node" entry is the first
            // created node.
            if (nodes.Count > 0)
            {
                World.Only<Triggering>().Activate(Trigger.StructureBuilt,
                    new Dictionary<string, object>()
                    {
                        ["node"] = nodes[0],
                        ["structures"] = nodes,
                        ["count"] = nodes.Count,
                        ["command"] = this
                    });
            }

            return nodes;
        }

        public override IEnumerable<INode> Revert()
        {
            _createdNodes.ForEach(n => n.Discard());
            // Fog of war is rebuilt after the nodes are gone, so it reflects their removal.
            World.Only<FogOfWar>().Rebuild();
            return _createdNodes;
        }

        /// <summary>
        /// The command string pairs the kind ID with a hash of the position.
        /// </summary>
        public override string CommandString => "build/" + Kind.ID + "/" + Positioned.PositionHash(Position);

        public override LocalizedString UndoDescription
            => Localization.LS("ui.command.build_structure", null, Kind.LName);
    }
}
