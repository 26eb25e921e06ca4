/*
 * Raises a council member's satisfaction by one step as an implicit, reversible command and
 * applies the race's reward for the new level, if there is one. Both directions report every node
 * in the world as changed, so reactions consider all of them. Revert lowers satisfaction by one
 * and does not touch the reward.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.Main.Empires.Races;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
    public class AdvanceRaceToNextLevel : Command
    {
        public CouncilMember Member { get; }

        public AdvanceRaceToNextLevel(World world, CouncilMember member) : base(world)
        {
            Member = member;
        }
        
        public override bool IsReversible => true;
        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            Member.ChangeSatisfaction(1);
            var level = Member.SatisfactionLevel;
            Member.Race.RewardFor(level)?.Apply(World.Only<CommandIssuer>());
            return World.All<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            Member.ChangeSatisfaction(-1);
            return World.All<INode>();
        }
    }
}
