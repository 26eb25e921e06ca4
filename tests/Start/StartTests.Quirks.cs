using System;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.Features;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Checkboxes;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Paged;
using Slipways.Main;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Empires.Mutators.Views;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Endgame;
using Slipways.Main.Events;
using Slipways.Main.RunResults;
using Slipways.Main.RunResults.RunViewing;
using Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing;
using Slipways.Main.Things.Constants;
using Slipways.Toplevel.Preps;
using Slipways.Toplevel.Preps.Views.Galaxies;
using Tests.Main.Jobs;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    // The sector page's quirks, on the pad with no mod; a seed is typed in the seed's input.
    public partial class StartTests
    {
        /// <summary>The mode cards on the pad, the standard card (A), the difficulty and the races
        /// (Start): the sector page.</summary>
        private UIMSeedSelection ToTheSectorPage(Keyboard keyboard)
        {
            FeatureFlags.ControllerSupport = true;
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseDifficulty"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseRaces"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseSector"));
            return G.World.Only<UIMSeedSelection>();
        }

        private static string[] Quirks(UIMSeedSelection page) => page.CurrentSector.Quirks.Select(q => q.Id).ToArray();

        /// <summary>The seed's edit button, the seed typed and Return.</summary>
        private static void TypeSeed(Keyboard keyboard, string seed)
        {
            var input = Object.FindObjectOfType<BlkHVSeedInput>();
            input.editButton.onClick.Invoke();
            EngineHost.RunFrames(5);
            Type(keyboard, seed + "\n");
            Assert.True(RunUntil(() => input == null || !input.textInput.isFocused));
            EngineHost.RunFrames(30);
        }

        private static void Click(string action)
        {
            Object.FindObjectsOfType<BlkHVBaseButton>().Single(b => action.Equals(b.ReferenceId)).SimulateClick();
            EngineHost.RunFrames(30);
        }

        /// <summary>The combobox's click and its option's click.</summary>
        private static void Pick(BlkHVCombobox combo, Func<object, bool> option)
        {
            combo.unityButton.onClick.Invoke();
            Assert.True(RunUntil(() => Object.FindObjectsOfType<BlkHVBaseButton>().Any(b => b.ReferenceId != null && option(b.ReferenceId))));
            Object.FindObjectsOfType<BlkHVBaseButton>().Single(b => b.ReferenceId != null && option(b.ReferenceId)).SimulateClick();
            EngineHost.RunFrames(30);
        }

        private static BlkHVCombobox QuirkCombo(string quirkId) => Object.FindObjectsOfType<BlkHVCombobox>()
            .Single(c => (c.Data.SelectedOption as MutatorSpec)?.Id == quirkId && c.Data is UIMSeedSelection.MutatorCombo);

        private static bool IsQuirk(object option, string quirkId) => (option as MutatorSpec)?.Id == quirkId;

        [Fact]
        public void TheSectorPagesQuirksAreAddedPickedLockedRemovedAndTypedInTheSeed()
        {
            var keyboard = new Keyboard();
            var page = ToTheSectorPage(keyboard);

            // Down to "Add quirks", A: one or two quirks of different kinds, each in its combobox.
            Press(keyboard, "{Axis7:-1}");
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => page.AllowQuirks));
            var quirks = page.CurrentSector.Quirks.ToList();
            Assert.InRange(quirks.Count, 1, 2);
            Assert.Equal(quirks.Count, quirks.Select(q => q.Kind).Distinct().Count());
            Assert.All(quirks, q => QuirkCombo(q.Id));
            // Each reads its score modifier in its style's colour, not as the style marker typed.
            Assert.All(quirks, q => Assert.Matches(@"^<color=#\w+>[-+]\d+%</color>$", ((BlkHVMutatorCombobox)QuirkCombo(q.Id)).scoreText.text));

            // A seed typed with a quirk; a slot added offers only the quirks of another kind.
            var number = page.CurrentSector.Seed.Substring(0, 12);
            TypeSeed(keyboard, number.ToLowerInvariant() + "-rich");
            Assert.Equal(number + "-RICH", page.CurrentSector.Seed);
            Assert.Equal(new[] { "quirk.rich_start" }, Quirks(page));
            var add = Object.FindObjectsOfType<BlkHVCombobox>().Single(c => c.Data is UIMSeedSelection.AddMutatorCombo);
            Assert.Equal(new[] { "quirk.short_slipways" }, add.Data.Options.Select(o => ((MutatorSpec)o).Id));
            Pick(add, o => IsQuirk(o, "quirk.short_slipways"));
            Assert.Equal(new[] { "quirk.rich_start", "quirk.short_slipways" }, Quirks(page));
            Assert.EndsWith("-RICH-SHORT", page.CurrentSector.Seed);

            // Another quirk of its kind picked in the first slot; that sector kept to type again.
            Pick(QuirkCombo("quirk.rich_start"), o => IsQuirk(o, "quirk.lean_start"));
            Assert.Equal(new[] { "quirk.lean_start", "quirk.short_slipways" }, Quirks(page));
            var kept = page.CurrentSector;
            Assert.EndsWith("-LEAN-SHORT", kept.Seed);

            // Locked, the quirk stays through a removal and a new sector of the sector type picked.
            Click("lock:quirk.lean_start");
            Click("remove_mutator:quirk.short_slipways");
            Assert.Equal(new[] { "quirk.lean_start" }, Quirks(page));
            Pick(Object.FindObjectsOfType<BlkHVCombobox>().Single(c => c.Data is UIMSeedSelection.SectorTypeCombo), o => o == page.SelectedSectorType);
            Assert.NotEqual(kept.GameSeed, page.CurrentSector.GameSeed);
            Assert.Equal("quirk.lean_start", Quirks(page)[0]);
            Assert.Equal(Quirks(page).Length, page.CurrentSector.Quirks.Select(q => q.Kind).Distinct().Count());

            // The seed typed again gives the same sector and quirks; naming an unknown quirk, or two of a
            // kind, it is refused.
            TypeSeed(keyboard, kept.Seed);
            Assert.Equal((kept.Seed, kept.GameSeed), (page.CurrentSector.Seed, page.CurrentSector.GameSeed));
            Assert.Equal(new[] { "quirk.lean_start", "quirk.short_slipways" }, Quirks(page));
            Assert.Empty(page.LockedQuirks);
            TypeSeed(keyboard, number + "-RICH-FOO");
            TypeSeed(keyboard, number + "-RICH-LEAN");
            keyboard.Keys.Add(-1);
            Assert.Equal(kept.Seed, page.CurrentSector.Seed);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void AGameStartedWithQuirksHasTheirEffectsAMultipliedScoreAndAFlaggedRecord()
        {
            var keyboard = new Keyboard();
            ToTheSectorPage(keyboard);
            // A sector whose start holds planets for the three colonies.
            var seed = "STD-0000000A-RICH-SHORT";
            TypeSeed(keyboard, seed);
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000), string.Join("\n", _exceptions));
            Press(keyboard, "{JoystickButton0}");

            // Rich start: half as many credits again; short slipways: a quarter less far.
            var empire = G.World.Only<Empire>();
            var constants = G.World.Only<ConstantRegistry>();
            Assert.Equal(seed, empire.GameConfig.Sector.Seed);
            Assert.Equal(Mathf.RoundToInt(constants.BaseConstant("starting.cash") * 1.5f), empire.Stock.Cash);
            Assert.Equal(constants.BaseConstant("slipway.range") * 0.75f, constants.Float("slipway.range"), 3);

            // Won: three colonies (the second's event answered) and a technology.
            GameJobsTests.Colonize("research");
            GameJobsTests.Colonize(null);
            var op = G.World.Only<ScriptedEventOp>();
            op.Select(op.Event.Choices.First(c => c.Effects.Count > 0));
            GameJobsTests.Colonize(null);
            var tech = empire.Technology.AllUnlocked.First();
            for (int year = 0; year < 10 && !tech.CanBeInvented(); year++) GameJobsTests.SkipYear();
            GameJobsTests.Issue(new Slipways.Main.Commands.Explicit.InventTech(G.World, tech));
            for (int year = 0; year < 3 && G.World.Any<GameEnd>() == null; year++) GameJobsTests.SkipYear();
            Assert.True(RunUntil(() => G.World.Any<GameEnd>() != null, 600));

            // The score's additions, multiplied by the quirks' modifiers: -10% and +20%.
            var scoring = empire.Scoring;
            var additions = scoring.ScoringRules.Where(r => r.Kind == ScoreKind.Addition).Sum(r => Mathf.RoundToInt(r.GetScore().Value));
            Assert.Equal(0.9f * 1.2f, scoring.ScoringRules.Single(r => r.Kind == ScoreKind.Multiplier).GetScore().Value, 3);
            var score = scoring.GetScore();
            Assert.Equal(Mathf.RoundToInt(additions * 0.9f * 1.2f), score);

            // A on the end screen: the record lists the quirks and its file name is flagged.
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>()?.CurrentPage is Slipways.Menus.InteractivePages.PageMainMenu, 3000));
            var path = Assert.Single(Directory.GetFiles(Path.Combine(_persistent, "saves", "runs", "standard")));
            var record = RunRecord.LoadFrom(path);
            Assert.Equal("win", record.outcome);
            Assert.Equal(score, record.score);
            Assert.Equal(new[] { "Rich start", "Short slipways" }, record.quirks.Select(q => q.ToString()));
            Assert.True(RunFilename.FromPath(path).UsedQuirks);

            // The statistics (Y on the mode cards), the best games: with known sectors included the run
            // is listed; "Include sectors with quirks" off leaves it out.
            var menu = G.World.Only<PagedUI>();
            ToTheModeCardsOnThePad(keyboard, menu);
            Type(keyboard, "{JoystickButton3}");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<BlkHVCombobox>().Any(c => "topCombo".Equals(c.ReferenceId))));
            var tabs = Object.FindObjectsOfType<BlkHVCombobox>().Single(c => "topCombo".Equals(c.ReferenceId)).Data;
            tabs.Select(tabs.Options[1]);
            Assert.True(RunUntil(() => Object.FindObjectOfType<BlkHVFilteringSelections>() != null));
            var filters = Object.FindObjectOfType<BlkHVFilteringSelections>();
            var difficulty = filters.GetCurrentValue<DifficultyLevel>("difficulty");
            Listed(() => Object.FindObjectOfType<BlkHVMutexTabs>().TabButtons.Single(b => ((DifficultyLevel)b.ReferenceId).Ordinal == record.difficulty).SimulateClick());
            var listed = Listed(() => Check("Include known sectors"));
            var filtered = Listed(() => Check("Include sectors with quirks"));
            // The filters' choices outlive the window: back as they were.
            filters.SetCurrentValue("difficulty", difficulty);
            filters.SetCurrentValue("include_known", false);
            filters.SetCurrentValue("include_quirks", true);
            keyboard.Keys.Add(-1);

            Assert.Equal((1, 0), (listed, filtered));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        private static void Check(string label) => Object.FindObjectsOfType<BlkHVCheckbox>().Single(c => c.labelText.text.Contains(label)).unityButton.onClick.Invoke();

        /// <summary>A filter changed, as a player's clicks come, after the list's last batch has settled
        /// (0.16 s); the runs listed once they are read.</summary>
        private static int Listed(Action change)
        {
            EngineHost.RunFrames(15);
            change();
            var list = Object.FindObjectOfType<BlkHVRunList>();
            var read = false;
            list.DataSource.ListenTo<bool>(RunDataSource.Events.LoadComplete, _ => read = true, list);
            Assert.True(RunUntil(() => read));
            EngineHost.RunFrames(5);
            return Object.FindObjectsOfType<HVRunView>().Length;
        }
    }
}
