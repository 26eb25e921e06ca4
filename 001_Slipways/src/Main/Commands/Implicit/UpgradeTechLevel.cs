/*
 * Raises the global tech level by one, and Revert lowers it by one. Each reads the current level
 * at the time it runs, so a level of 3 becomes 4 on Apply and returns to 3 on Revert. Neither
 * method reports changed nodes.
 */
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Technologies;
using System.Collections.Generic;
using NaughtyAttributes;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
    public class UpgradeTechLevel : Command
    {
        public UpgradeTechLevel(World world)
            : base(world)
        {
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            var tech = World.Only<TechSystem>();
            // The change is relative to the current level, not a fixed target level.
            tech.SetTechLevel(tech.TechLevel + 1);
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            var tech = World.Only<TechSystem>();
            tech.SetTechLevel(tech.TechLevel - 1);
            return Enumerable.Empty<INode>();
        }
    }
}
