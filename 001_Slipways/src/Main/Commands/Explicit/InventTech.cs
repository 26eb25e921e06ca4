/*
 * Invents a known technology as an undoable command. Apply fires BeforeTechInvented, invents the
 * tech through TechSystem, then fires TechInvented. Revert uninvents it and rebuilds the fog of
 * war without firing any trigger. Both report every node in the world as affected.
 */
using System.Collections.Generic;

using Meve.Worlds;
using Meve.Worlds.Models;
using Slipways.General.Localizations;
using Slipways.Main.Costs;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Fogs;

namespace Slipways.Main.Commands.Explicit
{
    public class InventTech : Command
    {
        public KnownTech Tech { get; }

        public InventTech(World world, KnownTech tech) : base(world)
        {
            Tech = tech;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;

        /// <summary>
        /// The cost is read from the tech each time Costs is enumerated, not captured at
        /// construction.
        /// </summary>
        public override IEnumerable<ISingleCost> Costs() {
            yield return Tech.CurrentCost;
        }

        public override IEnumerable<INode> Apply()
        {
            PerformInventSteps(World, Tech);
            return World.All<INode>();
        }
        
        public override IEnumerable<INode> Revert()
        {
            ReverseInventSteps(World, Tech);
            return World.All<INode>();
        }

        /// <summary>
        /// Static and given the world explicitly, so it needs no command instance. Listeners see
        /// BeforeTechInvented while the tech is not yet invented, and TechInvented after.
        /// </summary>
        public static void PerformInventSteps(World world, KnownTech tech) {
            world.Only<Triggering>().Activate(Trigger.BeforeTechInvented, 
                "tech", tech);
            world.Only<TechSystem>().Invent(tech);
            world.Only<Triggering>().Activate(Trigger.TechInvented, 
                "tech", tech);
        }

        public static void ReverseInventSteps(World world, KnownTech tech) {
            world.Only<TechSystem>().Uninvent(tech);
            world.Only<FogOfWar>().Rebuild();
        }

        /// <summary>
        /// Produces strings of the form invent/&lt;kind ID&gt;.
        /// </summary>
        public override string CommandString => "invent/" + Tech.Kind.ID;

        public override General.Localizations.LocalizedString UndoDescription => Localization.LS(
                "ui.command.invent_tech", null, Tech.Kind.LName);
    }
}
