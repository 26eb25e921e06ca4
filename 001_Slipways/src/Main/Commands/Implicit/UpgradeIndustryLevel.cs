/*
 * Raises an industry's level as an implicit, undoable command. Apply upgrades the industry, fires
 * the node-upgraded trigger with the resulting level and reports the industry's node. Revert
 * degrades it and reports the node again. Both are iterators, so they only act when enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds;
using NaughtyAttributes;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
    public class UpgradeIndustryLevel : Command
    {
        public Industry Industry { get; }

        public UpgradeIndustryLevel(World world, Industry industry)
            : base(world)
        {
            Industry = industry;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            Industry.Upgrade();
            // The level is read after Upgrade, so the trigger carries the new level.
            World.Only<Triggering>().Activate(Trigger.NodeUpgraded,
                "node", Industry.Node,
                "level", Industry.Level);
            yield return Industry.Node;
        }

        public override IEnumerable<INode> Revert()
        {
            // Reverting fires no trigger.
            Industry.Degrade();
            yield return Industry.Node;
        }
    }
}
