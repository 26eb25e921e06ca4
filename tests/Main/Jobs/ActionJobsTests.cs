using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Conds.Views;
using Slipways.Main.Empires.Views;
using Slipways.Main.Empires.Quests;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.ModalOps;
using Slipways.Main.Things.ModalOps.Specific;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Maps.Views;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Structures.Views;
using Slipways.Main.Unlocks;
using Slipways.Main.Zooms.Planets;
using Slipways.Main.Zooms.Structures;
using Slipways.Menus.InteractivePages;
using Tests.Start;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Main.Jobs
{
    // The scripted actions a node's popup offers, the connection kinds, the limited and local
    // unlocks, a structure's project, a relay's close-up left by a click outside or Escape, the
    // council's quest on the HUD, the tooltips of a project satellite, a built structure, a build
    // icon and the HUD's readouts, and its month bar, in a standard game started on its own.
    [Collection("Engine")]
    public class ActionJobsTests : StartedGame
    {
        public ActionJobsTests() : base(777)
        {
        }

        private static Empire Empire => G.World.Only<Empire>();

        /// <summary>The scripted actions the node's popup offers, opened as a click opens it.</summary>
        internal static string[] Offered(INode node)
        {
            var popups = G.World.Only<UIMNodePopups>();
            popups.TogglePopup(node);
            EngineHost.RunFrames(3);
            var offered = Buttons(popups.PopupsFor(node).Single()).Select(b => ((NodeAction)b.Action).ID).ToArray();
            popups.CloseAllPopups();
            EngineHost.RunFrames(3);
            return offered;
        }

        private static System.Collections.Generic.IEnumerable<BlkHVActionButton> Buttons(UIMNodePopup popup)
            => popup.BlockList.FindAllBlocks<BlkHVActionButton>().Where(b => b.Action is NodeAction { IsColonization: false });

        /// <summary>Opens the node's popup as a click does and clicks the action's button.</summary>
        internal static void Take(INode node, string action)
        {
            var popups = G.World.Only<UIMNodePopups>();
            popups.TogglePopup(node);
            EngineHost.RunFrames(3);
            Buttons(popups.PopupsFor(node).Single()).Single(b => ((NodeAction)b.Action).ID == action).button.onClick.Invoke();
            EngineHost.RunFrames(5);
        }

        internal static Planet[] FreePlanets => G.World.All<Planet>().Where(p => p.Industry == null).OrderBy(p => p.Position.magnitude).ToArray();

        /// <summary>Places the structure beside the planet, as the build tab's icon drags it out.</summary>
        internal static Structure Build(string kind, Planet beside)
        {
            var plan = G.World.Add(new PlannedStructure(StructureKind.All[kind], beside.Position));
            var spot = SpotBeside(plan, beside);
            EngineHost.RunFrames(3);
            Assert.True(plan.ExecuteIfPossible());
            if (!plan.WasDiscarded) plan.Discard();
            EngineHost.RunFrames(10);
            return G.World.All<Structure>().Single(s => s.Kind.ID == kind && s.Position == spot);
        }

        /// <summary>Moves the plan to a spot beside the planet where it may be placed.</summary>
        internal static Vector2 SpotBeside(PlannedStructure plan, Planet beside) =>
            new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down }
                .Select(d => beside.Position + d * 1.5f)
                .First(p => { plan.MoveTo(p); return plan.OperationValid().Allowed; });

        [Fact]
        public void AFreePlanetsPopupStartsEachModalOperationItOffers()
        {
            var planets = FreePlanets;
            Assert.Contains("tow", Offered(planets[0]));

            // Tow: a click on the towed planet (its selector) ends the tow where it stands.
            var cash = Empire.Stock.Cash;
            Take(planets[0], "tow");
            var tow = G.World.Only<TowModalOp>();
            tow.Finish();
            EngineHost.RunFrames(5);
            Assert.True(tow.WasDiscarded);
            Assert.Equal(cash - 3, Empire.Stock.Cash);

            // Transpose: the planet trades places with a free one in range.
            var first = FreePlanets.First();
            Take(first, "transpose");
            var swap = G.World.Only<TransposerModalOp>();
            var other = swap.EligiblePlanets.First();
            var (from, to) = (first.Position, other.Position);
            swap.TransposeWith(other);
            EngineHost.RunFrames(5);
            Assert.Equal(to, first.Position);
            Assert.Equal(from, other.Position);

            // Sensor: fired, the planet holds the sensor.
            var sensed = FreePlanets.First();
            Take(sensed, "setup_sensor");
            G.World.Only<SensorModalOp>().Fire(0f);
            EngineHost.RunFrames(5);
            Assert.Equal("planetary_sensor", sensed.Industry?.Kind.ID);

            // Fund research: the slider's popup applies its value (1 at first): a credit for a science.
            cash = Empire.Stock.Cash;
            var science = Empire.Stock.Science;
            Take(FreePlanets.First(), "fund_research");
            G.World.Only<Slipways.General.UI.Views.UIMPopup>().Perform("apply");
            EngineHost.RunFrames(5);
            Assert.Null(G.World.Any<ScalableOp>());
            Assert.Equal((cash - 1, science + 1), (Empire.Stock.Cash, Empire.Stock.Science));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void TheScenariosLimitedUnlockPaysForADishWhichALocalUnlockLetsRotate()
        {
            var cash = Empire.Stock.Cash;
            Assert.Equal(1, G.World.Only<LimitedUnlocks>().Remaining("structure.dish"));

            var dish = Build("dish", FreePlanets.First());

            Assert.Equal(cash, Empire.Stock.Cash);
            Assert.Equal(0, G.World.Only<LimitedUnlocks>().Remaining("structure.dish"));
            // Unlocked for structures only: the dish offers rotation, a planet does not; a planet
            // offers the transposer, unlocked for planets only, which the dish does not.
            Assert.Contains("rotate_structure", Offered(dish));
            Assert.DoesNotContain("transpose", Offered(dish));
            Assert.DoesNotContain("rotate_structure", Offered(FreePlanets.First()));

            Take(dish, "rotate_structure");
            var rotate = G.World.Only<RotateStructureOp>();
            rotate.UpdateRotation(90f);
            rotate.Finish();
            EngineHost.RunFrames(5);
            Assert.Equal(90f, dish.Rotation);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void APlannedConnectionCyclesThroughTheKindsUnlockedAndBuildsASlowshipLane()
        {
            var planets = FreePlanets;
            var (a, b) = planets.SelectMany(p => planets.Select(q => (p, q))).Where(pq => pq.p != pq.q)
                .OrderBy(pq => (pq.p.Position - pq.q.Position).magnitude).First();
            GameJobsTests.Colonize(null, a);
            GameJobsTests.Colonize(null, b);

            var plan = G.World.Add(new PlannedConnection(a));
            EngineHost.RunFrames(3);
            Assert.True(plan.HasMoreKindsAvailable);
            // The pad's shoulder button: slowship, everted, back to the slipway, slowship again.
            plan.ChangeToNextKind();
            Assert.IsType<SlowshipConnection>(plan.Command.Kind);
            plan.ChangeToNextKind();
            Assert.IsType<EvertedConnection>(plan.Command.Kind);
            plan.ChangeToNextKind();
            plan.ChangeToNextKind();
            var cash = Empire.Stock.Cash;
            // Let go over the other colony.
            plan.DragEndTo(b.Position);
            EngineHost.RunFrames(3);
            plan.Finish();
            EngineHost.RunFrames(10);

            Assert.Equal(cash - 10, Empire.Stock.Cash);

            Assert.Contains(G.World.All<IConnection>(), c => c is Shiplane && (c.From == a && c.To == b || c.From == b && c.To == a));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void ARelaysProjectButtonIsEnabledOnceASlipwayMakesTheRelayActive()
        {
            // The council's tech that unlocks the orbital farm, invented.
            var tech = Empire.Technology.AllUnlocked.First(t => t.Kind.ID == "orbital_agriculture");
            Empire.Stock.Receive(Slipways.Main.Things.Nodes.Products.Resource.Science, tech.CurrentCost.Amount);
            Assert.True(G.World.Only<CommandIssuer>().Issue(new InventTech(G.World, tech)));
            var colony = GameJobsTests.Colonize(null, FreePlanets.First());
            var relay = Build("relay", colony);
            var farm = ProjectKind.All["orbital_farm"];

            // Closed up (the pad's A on the relay), its project button is disabled at level 0.
            var zoom = G.World.Add(new StructureZoom(relay));
            EngineHost.RunFrames(10);
            Assert.False(ProjectButton(zoom, farm).button.interactable);
            zoom.Quit();
            EngineHost.RunFrames(10);

            Assert.True(G.World.Only<CommandIssuer>().Issue(new BuildConnection(G.World, colony, relay, G.World.Only<ConnectionKinds>().Slipway)));
            EngineHost.RunFrames(10);
            Assert.Equal(1, relay.Level);

            zoom = G.World.Add(new StructureZoom(relay));
            EngineHost.RunFrames(10);
            var button = ProjectButton(zoom, farm);
            Assert.True(button.button.interactable);
            button.button.onClick.Invoke();
            EngineHost.RunFrames(10);
            Assert.True(relay.HasProject(farm));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void ARelaysCloseUpBlocksSavingTheMapAndTheHUDAndALeftClickOutsideARightClickThatReachesTheMapOrEscapeLeavesIt()
        {
            var relay = Build("relay", GameJobsTests.Colonize(null, FreePlanets.First()));
            // The colony's discovery ring blocks saving while it spreads.
            Frames.RunUntil(() => GameState.Current.SavingAllowed(), 600);
            Assert.Equal((true, true, true), State());
            var map = G.World.Only<Slipways.Main.Things.Maps.Map>().View<VMap>();

            // A click on the relay opens its close-up (a dish has none); a left click outside leaves it
            // and goes no further.
            Click(0, (IUIAware)relay.MainView);
            var zoom = G.World.Only<StructureZoom>();
            Assert.Equal((false, false, false), State());
            Assert.IsType<HVModalBlocker>(Click(0, Blocker()).ConsumedBy);
            Assert.True(zoom.WasDiscarded);
            Assert.Equal((true, true, true), State());

            // A right click outside leaves it and reaches the map, which starts scrolling.
            Click(0, (IUIAware)relay.MainView);
            zoom = G.World.Only<StructureZoom>();
            Assert.Same(map, Click(1, Blocker()).ConsumedBy);
            Assert.True(zoom.WasDiscarded);

            Click(0, (IUIAware)relay.MainView);
            EscapeLeaves(G.World.Only<StructureZoom>(), _keyboard, _exceptions);
            Assert.Equal((true, true, true), State());
        }

        [Fact]
        public void WithARelaysCloseUpOpenF8WritesItsReportAndTheHelpKeyIsHeldButATabsKeyAndAClickOnTheHUDReachNothing()
        {
            var relay = Build("relay", GameJobsTests.Colonize(null, FreePlanets.First()));
            Click(0, (IUIAware)relay.MainView);
            Assert.False(GameState.Current.LayerEnabled(InteractionLayer.HUD));
            // A click on a HUD tab, disabled, reaches nothing below it.
            var map = G.World.Only<Slipways.Main.Things.Maps.Map>().View<VMap>();
            var tab = Object.FindObjectsOfType<VTabButton>().First();
            var ui = G.World.Only<UISystem>();
            var press = ui.Deliver(new UIEMouseDown { Button = 0, UISystem = ui, InteractionStack = new IUIAware[] { tab, map } });
            Assert.DoesNotContain(press.Steps, s => s.handler == (IUIAware)map);

            // The help key (Alt) held, then let go; the HUD's tab buttons are offered keys first.
            var controls = G.World.Only<CommonControls>();
            _keyboard.Type("{LeftAlt}");
            Assert.True(Frames.RunUntil(() => controls.PreviewKeyPressed()));
            Assert.True(Frames.RunUntil(() => !controls.PreviewKeyPressed()));

            // The build tab's key, then F8, which writes its report.
            var home = Path.Combine(_persistent, "home");
            Directory.CreateDirectory(home);
            var savedHome = System.Environment.GetEnvironmentVariable("HOME");
            System.Environment.SetEnvironmentVariable("HOME", home);
            try
            {
                _keyboard.Type("b{F8}");
                Assert.True(Frames.RunUntil(() => Directory.GetFiles(home, "*.zip", SearchOption.AllDirectories).Any()));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("HOME", savedHome);
            }
            Assert.Empty(G.World.All<UIMStructureIcon>());
            Assert.False(G.World.Only<StructureZoom>().WasDiscarded);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        /// <summary>Saving allowed, and the map's objects and the HUD taking input.</summary>
        private static (bool saving, bool map, bool hud) State()
            => (GameState.Current.SavingAllowed(), GameState.Current.LayerEnabled(InteractionLayer.MapObjects), GameState.Current.LayerEnabled(InteractionLayer.HUD));

        /// <summary>The open close-up's blocker, under the pointer wherever the close-up is not.</summary>
        internal static IUIAware Blocker() => G.Services.Get<ViewSystem>().HeadlessViews<HVModalBlocker>().Single();

        /// <summary>The button pressed and let go with the handler under the pointer, delivered by the
        /// UI system as the mouse's are; gives the press's delivery.</summary>
        internal static UIEventDelivery Click(int button, IUIAware under)
        {
            var ui = G.World.Only<UISystem>();
            var press = ui.Deliver(new UIEMouseDown { Button = button, UISystem = ui, InteractionStack = new[] { under } });
            ui.Deliver(new UIEMouseUp { Button = button, UISystem = ui, InteractionStack = new[] { under } });
            EngineHost.RunFrames(60);
            return press;
        }

        /// <summary>Escape pressed in the open close-up leaves it, and the in-game menu does not open.</summary>
        internal static void EscapeLeaves(Model zoom, Keyboard keyboard, List<string> exceptions)
        {
            EngineHost.RunFrames(10);
            keyboard.Press("{Escape}", () => zoom.WasDiscarded, 60);
            Assert.True(zoom.WasDiscarded);
            Assert.Null(G.World.Any<UIMIngameMenuTab>());
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions.Distinct()));
        }

        [Fact]
        public void APointingAtAPlanetsProjectSatelliteShowsItsBuiltProjectsInATooltip()
        {
            var colony = GameJobsTests.Colonize(null);
            var farm = ProjectKind.All["orbital_farm"];
            Assert.True(G.World.Only<CommandIssuer>().Issue(new BuildProject(G.World, farm, colony)));
            EngineHost.RunFrames(10);

            // The pointer over the satellite, in front of its planet.
            var satellite = colony.View<VProjectSatellite>();
            Assert.Contains(TooltipPointingAt(satellite, (IUIAware)colony.NodeView), t => t.Contains(farm.LName));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void ACouncilQuestShowsOnTheHudWithItsSurveysAndItsTooltipAndAnUndoneSurveyCountsNoMore()
        {
            // The survey quest's icon on the HUD's condition bar, spawned as the game starts.
            var quest = G.World.All<GlobalCondition>().Select(c => c.View<VCondition>()).First(v => v != null);
            Assert.Equal("Surveys: 0", quest.summaryText.text);
            // A planet surveyed counts on it.
            GameJobsTests.Issue(new ExecuteAction(FreePlanets.First(), "survey"));
            Assert.Equal("Surveys: 1", quest.summaryText.text);
            Assert.Contains(TooltipPointingAt(quest), t => t.Contains("Survey " + QuestKind.All["survey"].Progression[0]));
            // Undone with its key, the survey counts no more.
            _keyboard.Press("u", () => quest.summaryText.text == "Surveys: 0", 60);
            Assert.False(FreePlanets.First().CustomData.Has("surveyed"));
            Assert.Equal("Surveys: 0", quest.summaryText.text);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void AfterTheSurveyThatRaisesItsMembersLevelAQuestsTooltipNamesTheNextGoal()
        {
            var quest = Empire.Quests.ActiveQuests.First();
            var view = quest.QuestCondition.View<VCondition>();
            var goals = QuestKind.All["survey"].Progression;
            foreach (var planet in FreePlanets.Take(goals[0])) GameJobsTests.Issue(new ExecuteAction(planet, "survey"));

            Frames.RunUntil(() => quest.Member.SatisfactionLevel >= 1, 600);
            Assert.Equal(1, quest.Member.SatisfactionLevel);
            Assert.Contains(TooltipPointingAt(view), t => t.Contains("Survey " + goals[1] + " planets."));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void APointingAtABuiltStructureAndAtABuildIconShowsEachOnesTooltip()
        {
            var dish = Build("dish", FreePlanets.First());
            Assert.Contains(TooltipPointingAt(dish.View<VStructure>()), t => t.Contains(dish.Kind.LName));

            // The build tab opened with its key, its first icon pointed at.
            _keyboard.Press("b");
            var icon = G.World.All<UIMStructureIcon>().First();
            Assert.Contains(TooltipPointingAt(icon.View<VStructureIcon>()), t => t.Contains(icon.Kind.LName));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void PointingAtTheHudsCashAndDateReadoutsShowsTheirTooltipsAndItsMonthBarHoldsABlockAMonth()
        {
            // A colony's upkeep: a flow of cash.
            GameJobsTests.Colonize(null);
            var cash = TooltipPointingAt(Object.FindObjectsOfType<VResourceDisplay>().Single(r => r.resource == Resource.Cash.ID));
            Assert.Contains(cash, t => t.Contains(Resource.Cash.LName + ": " + Empire.Stock.Cash));
            var upkeep = Empire.Stock.TotalFlowsByCategory.Single(f => f.Key.Item2 == Resource.Cash && f.Value != 0);
            Assert.Contains(cash, t => t.Contains(upkeep.Key.Item1.Format(Resource.Cash, upkeep.Value)));

            var date = TooltipPointingAt(Object.FindObjectOfType<VTimeDisplay>());
            Assert.Contains(date, t => t.Contains("Current date: ") && t.Contains(Empire.Time.Date.Year.ToString()));
            Assert.Contains(date, t => t.Contains($">{Empire.Time.Date.MonthsUntilNextTurn} months</color> remaining"));

            // A block a month, those left in the year visible.
            var blocks = Object.FindObjectOfType<VMonthBar>().blockHost.GetComponentsInChildren<DVMonthBlock>();
            Assert.Equal(Empire.Time.MonthsPerYear, blocks.Length);
            Assert.Equal(Empire.Time.MonthsUntilEndOfTurn, blocks.Count(b => b.image.color == Color.white));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        /// <summary>The pointer over these, nearest first, with the mouse in use (a pad test before
        /// may have left the game on the pad): the texts of the one tooltip shown, the first's.</summary>
        internal static string[] TooltipPointingAt(params IUIAware[] under)
        {
            var ui = G.World.Only<UISystem>();
            ui.Elements<PointedAt>().ToList().ForEach(p => p.Discard());
            ui.Deliver(new UIEMouseScroll { UISystem = ui }, new IUIAware[0]);
            ui.AddElement(new PointedAt(under));
            return ShownTooltip((ITooltipped)under[0]);
        }

        /// <summary>The texts of the one tooltip shown, the source's.</summary>
        internal static string[] ShownTooltip(ITooltipped source)
        {
            // A tooltip shows after its delay (a map node's: 0.3 s) once what it points at stands
            // still (a build icon lifts when hovered): its texts are there.
            var views = G.Services.Get<ViewSystem>();
            Frames.RunUntil(() => views.HeadlessViews<HVTooltip>().ToList() is [var shown] && shown.CurrentSettings.Source == source && shown.GetComponentsInChildren<TMP_Text>().Any(), 60);

            var tooltip = views.HeadlessViews<HVTooltip>().Single();
            Assert.Same(source, tooltip.CurrentSettings.Source);
            return tooltip.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        }

        /// <summary>Stands in for the pointer (there is no mouse): names what is under it, nearest first.</summary>
        private class PointedAt : Element<UISystem>, ICustomHoverLogic
        {
            private readonly IUIAware[] _under;

            public PointedAt(params IUIAware[] under) => _under = under;

            public IEnumerable<IUIAware> HoverCandidates(bool mouseMoved, IUIAware lastPointedTo, IReadOnlyCollection<IUIAware> mouseStack) => _under;
        }

        private static BlkHVSquareButton ProjectButton(StructureZoom zoom, ProjectKind project)
            => zoom.View<VStructureDetailInfo>().GetComponentsInChildren<BlkHVSquareButton>().Single(b => b.Action == project);
    }

    // Escape, then the pad's B, ends each action a free planet's or the dish's popup starts, before
    // it is finished; the pad's A opens the close-up of what the map cursor is on.
    [Collection("Engine")]
    public class ActionCancelJobsTests : StartedGame
    {
        public ActionCancelJobsTests() : base(777, pad: true)
        {
        }

        private void Press(string keys) => _keyboard.Press(keys, null, 60);

        [Fact]
        public void TheMapCursorTakenStraightFromAColonyToTheRelayBesideItHandsThePadsAToTheRelayAlone()
        {
            Press("{JoystickButton1}");
            var colony = GameJobsTests.Colonize(null, ActionJobsTests.FreePlanets.First());
            var relay = ActionJobsTests.Build("relay", colony);
            var cursor = G.World.Only<MainMapCursor>();

            cursor.MoveTo(colony.Position);
            Assert.True(Frames.RunUntil(() => cursor.Selected == colony, 60));
            cursor.MoveTo(relay.Position);
            Assert.True(Frames.RunUntil(() => cursor.Selected == relay, 60));
            Press("{JoystickButton0}");
            Assert.Same(relay, G.World.Only<StructureZoom>().Structure);
        }

        [Fact]
        public void ThePadsAOnARelayOrAColonyUnderTheMapCursorOpensItsCloseUpAndEscapeOrALeftClickOutsideLeavesAColonysWhichFirstSelectsNoQualityRow()
        {
            // The pad takes over (as the briefing's A does in a game from the menu): B, with nothing
            // to undo yet.
            Press("{JoystickButton1}");
            // The council's tech that unlocks the orbital farm, invented: each close-up offers it.
            var empire = G.World.Only<Empire>();
            var tech = empire.Technology.AllUnlocked.First(t => t.Kind.ID == "orbital_agriculture");
            empire.Stock.Receive(Slipways.Main.Things.Nodes.Products.Resource.Science, tech.CurrentCost.Amount);
            Assert.True(G.World.Only<CommandIssuer>().Issue(new InventTech(G.World, tech)));
            var colony = GameJobsTests.Colonize(null, ActionJobsTests.FreePlanets.First());
            var relay = ActionJobsTests.Build("relay", colony);
            var cursor = G.World.Only<MainMapCursor>();

            // The left stick takes the cursor from the screen's middle left to the colony, then down
            // to the relay beside it, where it snaps; A opens the relay's close-up, B leaves it.
            Press("{LeftStickH:-1}{LeftStickH:-1}");
            Assert.Same(colony, cursor.Selected);
            Press("{LeftStickV:1}{LeftStickV:1}");
            Assert.Same(relay, cursor.Selected);
            Press("{JoystickButton0}");
            var relayZoom = G.World.Only<StructureZoom>();
            Assert.Same(relay, relayZoom.Structure);
            Press("{JoystickButton1}");
            Assert.True(relayZoom.WasDiscarded);

            // Up to the colony: A opens its close-up, whose first selection is its project, not a
            // quality row; Escape leaves it.
            Press("{LeftStickV:-1}{LeftStickV:-1}");
            Assert.Same(colony, cursor.Selected);
            Press("{JoystickButton0}");
            var selected = ((PadNavGroup)G.World.Only<PadStack>().Top).Selected?.Owner;
            Assert.Equal(ProjectKind.All["orbital_farm"], Assert.IsType<BlkHVSquareButton>(selected).Action);
            ActionJobsTests.EscapeLeaves(G.World.Only<PlanetZoom>(), _keyboard, _exceptions);

            // Open again, a left click outside leaves it (the relay's close-up, left by B, left no
            // blocker behind).
            Press("{JoystickButton0}");
            var zoom = G.World.Only<PlanetZoom>();
            ActionJobsTests.Click(0, ActionJobsTests.Blocker());
            Assert.True(zoom.WasDiscarded);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void EscapeOrThePadsBCancelsAPopupsActionAndGivesItsCostBack()
        {
            var stock = G.World.Only<Empire>().Stock;
            var dish = ActionJobsTests.Build("dish", ActionJobsTests.FreePlanets.First());
            // Escape first, with the mouse in use (a pad test before may have left the game on the
            // pad, where the modal bar that takes Escape is hidden).
            var ui = G.World.Only<UISystem>();
            ui.Deliver(new UIEMouseScroll { UISystem = ui }, new IUIAware[0]);
            foreach (var key in new[] { "{Escape}", "{JoystickButton1}" })
            {
                foreach (var (action, cost) in new[] { ("beacon", 1), ("tow", 3), ("transpose", 3), ("setup_sensor", 4), ("rotate_structure", 0), ("fund_research", 0) })
                {
                    var cash = stock.Cash;
                    ActionJobsTests.Take(action == "rotate_structure" ? dish : ActionJobsTests.FreePlanets.First(), action);
                    Assert.NotNull(G.World.Any<ModalOperation>());
                    Assert.Equal(cash - cost, stock.Cash);

                    _keyboard.Press(key);
                    Assert.True(G.World.Any<ModalOperation>() == null, $"{key} left {action} open");
                    Assert.Null(G.World.Any<Slipways.General.UI.Views.UIMPopup>());
                    Assert.Equal(cash, stock.Cash);
                    Assert.Equal(0f, dish.Rotation);
                }
            }
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }
    }

    // On the pad, the build tab's icons are reached with the D-pad, and A on one builds its
    // structure at the map cursor; the D-pad from the map reaches the HUD's readouts.
    [Collection("Engine")]
    public class PadBuildJobsTests : StartedGame
    {
        public PadBuildJobsTests() : base(777, pad: true)
        {
        }

        [Fact]
        public void BThenTheDPadAndAOnAnIconBuildItsStructureAtTheMapCursor()
        {
            var empire = G.World.Only<Empire>();
            var cash = empire.Stock.Cash;
            var plan = G.World.Add(new PlannedStructure(StructureKind.All["dish"], Vector2.zero));
            var spot = ActionJobsTests.SpotBeside(plan, ActionJobsTests.FreePlanets.First());
            plan.Discard();

            // The build tab, then its second icon (the D-pad right from the first): the dish.
            foreach (var key in new[] { "b", "{Axis6:1}" })
                _keyboard.Press(key);
            // The map cursor where the dish may stand (the first pad input put it at the screen's centre).
            G.World.Only<MainMapCursor>().MoveTo(spot);
            // A down plans the dish at the cursor, A up places it there.
            _keyboard.Press("{JoystickButton0}", () => G.World.Any<Structure>() != null && G.World.Any<PlannedStructure>() == null);

            var built = Assert.Single(G.World.All<Structure>());
            Assert.Equal("dish", built.Kind.ID);
            Assert.True((built.Position - spot).magnitude < 0.01f, $"{built.Position} is not {spot}");
            Assert.Null(G.World.Any<PlannedStructure>());
            // Paid by the scenario's limited unlock, not with cash.
            Assert.Equal(0, G.World.Only<LimitedUnlocks>().Remaining("structure.dish"));
            Assert.Equal(cash, empire.Stock.Cash);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void TheDPadRightFromTheMapOpensTheHudOnTheUndoButtonAndLeftReachesTheTurnButtonAndTheReadoutsEachWithItsTooltip()
        {
            // The HUD's focus opens on its resources' last item, the undo button.
            _keyboard.Press("{Axis6:1}", () => G.World.Any<PadHudFocus>() != null, 60);
            var focus = (PadNavGroup)G.World.Only<PadStack>().Top;
            Assert.IsType<VUndoButton>(focus.Selected?.Owner);
            // The turn button, hovered, shows the year's months left as a skip's on the month bar.
            _keyboard.Press("{Axis6:-1}", () => focus.Selected?.Owner is VTurnButton, 60);
            var left = G.World.Only<Empire>().Time.MonthsUntilEndOfTurn;
            var blocks = Object.FindObjectOfType<VMonthBar>().blockHost.GetComponentsInChildren<DVMonthBlock>();
            Frames.RunUntil(() => blocks.Count(b => b.image.color == Color.red) == left, 60);
            Assert.Equal(left, blocks.Count(b => b.image.color == Color.red));

            _keyboard.Press("{Axis6:-1}", () => focus.Selected?.Owner is VTimeDisplay, 60);
            var date = Assert.IsType<VTimeDisplay>(focus.Selected?.Owner);
            Assert.Contains(ActionJobsTests.ShownTooltip(date), t => t.Contains("Current date: "));

            _keyboard.Press("{Axis6:-1}", () => focus.Selected?.Owner != date, 60);
            var readout = Assert.IsType<VResourceDisplay>(focus.Selected?.Owner);
            var resource = Resource.All[readout.resource];
            var reserve = G.World.Only<Empire>().Stock.Reserve(resource);
            Assert.Contains(ActionJobsTests.ShownTooltip(readout), t => t.Contains(resource.LName + ": " + reserve));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }
    }
}
