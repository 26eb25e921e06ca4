using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.Main.Empires;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Stats;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.GameActions;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Structures;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // A player's jobs in a game MainScene started, as the run starts it, each through the views and
    // keys that issue it; none may log an exception.
    [Collection("Engine")]
    public class JobTests : StartedGame
    {
        public JobTests() : base(2024)
        {
        }

        /// <summary>Types the key and runs frames until the condition holds (or a few seconds pass).</summary>
        private void Press(string keys, Func<bool> until) => _keyboard.Press(keys, until, 300);

        private static void RunFrames(int count, Func<bool> until = null) => Frames.RunUntil(until ?? (() => false), count);

        /// <summary>Colonizes the planet with the industry as its popup's button does: the popup
        /// opens on a click, and its option issues the action.</summary>
        private static void Colonize(Planet planet, string industry)
        {
            var popups = G.World.Only<UIMNodePopups>();
            popups.TogglePopup(planet);
            RunFrames(5);
            var kind = planet.AvailableIndustries().First(k => k.ID == industry);
            foreach (var popup in popups.PopupsFor(planet)) popup.Dismiss();
            Assert.True(G.World.Only<CommandIssuer>().Issue(new ExecuteAction(new NodeAction(planet, new ColonizeActionSpec(kind)))));
            RunFrames(30);
            Assert.Equal(kind, planet.Industry?.Kind);
        }

        /// <summary>Drags a slipway from one node to another and lets go, as the mouse does.</summary>
        private static void BuildSlipway(INode from, INode to)
        {
            var plan = G.World.Add(new PlannedConnection(from));
            RunFrames(3);
            plan.DragEndTo(to.Position);
            RunFrames(3);
            Assert.True(plan.OperationValid().Allowed, plan.OperationValid().ToString());
            Assert.True(plan.ExecuteIfPossible());
            if (!plan.WasDiscarded) plan.Discard();
            RunFrames(30);
        }

        [Fact]
        public void ASlipwayBetweenColoniesFormsATradeRoute()
        {
            // The closest farm and mine the start shows.
            var planets = G.World.All<Planet>().ToList();
            var pair = planets.SelectMany(a => planets.Select(b => (farm: a, mine: b)))
                .Where(p => p.farm != p.mine && p.farm.AvailableIndustries().Any(k => k.ID == "farming") && p.mine.AvailableIndustries().Any(k => k.ID == "mining"))
                .OrderBy(p => (p.farm.Position - p.mine.Position).magnitude)
                .First();
            Colonize(pair.farm, "farming");
            Colonize(pair.mine, "mining");

            BuildSlipway(pair.farm, pair.mine);
            RunFrames(300, () => G.World.All<TradeRoute>().Any());

            Assert.NotEmpty(G.World.All<TradeRoute>());
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ARelayIsBuiltAndPaid()
        {
            var relay = StackedDataDriven<StructureKind>.AllList.First(k => k.ID == "relay");
            var stock = G.World.Only<Empire>().Stock;
            var cash = stock.Cash;

            // Placed beside a planet the start shows, where the plan allows it, as the build tab's
            // icon drags it out.
            var plan = G.World.Add(new PlannedStructure(relay, Vector2.zero));
            var planet = G.World.All<Planet>().First();
            var spot = new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down }
                .Select(d => planet.Position + d * 1.5f)
                .First(p => { plan.MoveTo(p); return plan.OperationValid().Allowed; });
            RunFrames(3);
            Assert.True(plan.ExecuteIfPossible());
            if (!plan.WasDiscarded) plan.Discard();
            RunFrames(30);

            Assert.Contains(G.World.All<Structure>(), s => s.Kind == relay && s.Position == spot);
            Assert.Equal(cash - 20, stock.Cash);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void UUndoesTheLastMove()
        {
            var planet = G.World.All<Planet>().First(p => p.AvailableIndustries().Any());
            Colonize(planet, planet.AvailableIndustries().First().ID);

            // With the default settings the undo shows its banner.
            Press("u", () => planet.Industry == null);

            Assert.Null(planet.Industry);
            RunFrames(10);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheTabKeysOpenTheirTabs()
        {
            var hud = G.World.Only<UIMTabHUD>();
            // The technology tab lists the techs known: the first tier's, as the console unlocks them.
            var techs = G.World.Only<TechSystem>();
            foreach (var kind in StackedDataDriven<TechKind>.AllList.Where(t => t.BaseTier == 1)) techs.Unlock(kind, UnlockSource.FromScenario());

            Press("b", () => hud.OpenedTab is UIMStructuresTab);
            Assert.IsType<UIMStructuresTab>(hud.OpenedTab);
            Press("{Escape}", () => hud.OpenedTab == null);
            Press("t", () => hud.OpenedTab is UIMTechnologyTab);
            Assert.IsType<UIMTechnologyTab>(hud.OpenedTab);
            Press("{Escape}", () => hud.OpenedTab == null);
            Press("i", () => hud.OpenedTab is UIMStatusTab);
            Assert.IsType<UIMStatusTab>(hud.OpenedTab);
            EngineHost.RunFrames(10);

            Assert.Empty(_exceptions);
        }
    }
}
