/*
 * Advances to the next turn by charging the time left until it. Apply and Revert do nothing. The
 * command's only content is its TimeCost, fixed at construction from the empire's date.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Things.Nodes;
using Time = Slipways.Main.Empires.Time;

namespace Slipways.Main.Commands.Explicit
{
    public class SkipToNextTurn : Command
    {
        private TimeCost _timeToNextTurn;

        public SkipToNextTurn(World world) : base(world)
        {
            var empire = World.Only<Empire>();
            // Measured when the command is created, so a command built earlier keeps its original
            // month count.
            _timeToNextTurn = new TimeCost(empire.Time.Date.MonthsUntilNextTurn);
        }
        
        public override IEnumerable<ISingleCost> Costs() {
            yield return _timeToNextTurn;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;
        
        public override IEnumerable<INode> Apply()
        {
            yield break;
        }

        public override IEnumerable<INode> Revert()
        {
            yield break;
        }

        public override string CommandString => "skip_turn";

        public override General.Localizations.LocalizedString UndoDescription => 
            Localization.LS("ui.command.skip_to_next_turn");
    }
}
