using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Elements;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Empires
{
    /// <summary>
    /// Upgrades industries once they are ready, as part of the forward update after each change.
    /// </summary>
    public class Levels : Element<Empire>
    {
        /// <summary> Check all given nodes that CAN be upgraded, call their upgrade function if they have an input amount for it. </summary>
        public void UpgradeEligibleNodes(IEnumerable<INode> nodesToCheck)
        {
            var industriesToCheck = nodesToCheck
                .Select(node => node.TryGetElement<Industry>())
                .Where(i => i != null);
            
            var issuer = World.Only<CommandIssuer>();
            
            foreach (var industry in industriesToCheck)
            {
                // Each upgrade is issued as its own command, so it can be reverted like other
                // commands.
                if (industry.IsReadyToUpgrade())
                    issuer.Issue(new UpgradeIndustryLevel(World, industry));
            }
        }
    }
}
