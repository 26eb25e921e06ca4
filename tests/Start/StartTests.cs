using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System;
using Meve.Worlds.Scenes;
using Slipways.General.Audio;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Gamepads;
using Slipways.General.Modding.Mods;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Slipways.General.UserConfiguration.Blocks;
using Slipways.General.UserConfiguration;
using Slipways.General;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Persistence;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Planets;
using Slipways.Main;
using Slipways.Menus.InteractivePages;
using Slipways.Menus.TechnicalPages;
using Slipways.Toplevel.Preps.Views.Races;
using Slipways.Toplevel.Preps.Views.Saves;
using Slipways.Toplevel.Preps;
using UnityEngine.SceneManagement;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // The engine stand-in's frame loop is one per process: tests that drive it share this collection.
    [Collection("Engine")]
    public partial class StartTests : IDisposable
    {
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _exceptions = new List<string>();

        private void Logged(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || message.Contains("Exception")) _exceptions.Add(message + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Logged;
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                UnityEngine.Object.Destroy(root);
            EngineHost.RunFrame();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            Environment.SetEnvironmentVariable("RANKED_API_HOST", null);
            Slipways.General.Features.FeatureFlags.ControllerSupport = false;
        }

        private PagedUI StartToTheMainMenu(TextReader keyboard)
        {
            // The program's working folder holds Data/, which the build packs beside the tests.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            Application.logMessageReceived += Logged;
            EngineHost.Setup(keyboard);
            // As in a new process, no game setup is kept from an earlier start.
            GameSetupService.InvalidateSnapshots();

            EngineHost.LoadScene("InitializerScene");
            PagedUI menu = null;
            RunUntil(() => (menu = SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>())?.CurrentPage is PageMainMenu);
            return menu;
        }

        [Fact]
        public void TheStartReachesTheMainMenu()
        {
            var menu = StartToTheMainMenu(new StringReader(""));

            Assert.Empty(_exceptions);
            Assert.IsType<PageMainMenu>(menu?.CurrentPage);
        }

        [Fact]
        public void AModsLoadingErrorIsShownAtTheNextStartInDeveloperMode()
        {
            // Developer mode and a mod whose script fails, both active.
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "devmode"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "devmode", "mod.pkg.py"), "name = \"Developer mode\"\ncontents = []\n");
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "broken"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "broken", "mod.pkg.py"), "name = \"Broken\"\ncontents = [\"broken.py\"]\n");
            File.WriteAllText(Path.Combine(_persistent, "mods", "broken", "broken.py"), "raise Exception(\"broken on purpose\")\n");
            File.WriteAllText(Path.Combine(_persistent, "mods.json"), "{\"modOrder\": [\"mods/devmode/mod\", \"mods/broken/mod\"], \"activeIds\": [\"mods/devmode/mod\", \"mods/broken/mod\"]}");

            // The failing mod is disabled and the menu loaded again, reading its error back from mods.json.
            Assert.IsType<PageMainMenu>(StartToTheMainMenu(new StringReader(""))?.CurrentPage);

            var mods = G.World.Only<ModList>();
            Assert.True(mods.DeveloperMode);
            Assert.Equal(new[] { "mods/devmode/mod" }, mods.ActiveIdsInOrder);
            // The error the mod list window shows for it (ModList.ErrorFor is internal).
            var error = (ModLoadingError)typeof(ModList).GetMethod("ErrorFor", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(mods, new object[] { "mods/broken/mod" });
            Assert.Contains("broken on purpose", error?.ExceptionMessage);
            // The menu opens the mod list, which shows the error.
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Slipways.General.Modding.Views.VModListAdmin>());
        }

        // The developer mode mod, installed and active as the mod list keeps it.
        private void InstallDeveloperMode()
        {
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "devmode"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "devmode", "mod.pkg.py"), "name = \"Developer mode\"\ncontents = []\n");
            File.WriteAllText(Path.Combine(_persistent, "mods.json"), "{\"modOrder\": [\"mods/devmode/mod\"], \"activeIds\": [\"mods/devmode/mod\"]}");
        }

        [Fact]
        public void InDeveloperModeTheConsoleStartsANewGame()
        {
            InstallDeveloperMode();
            var keyboard = new Keyboard();
            Assert.IsType<PageMainMenu>(StartToTheMainMenu(keyboard)?.CurrentPage);

            // ` opens the console; the line configures a standard game, seats the default council and starts it.
            keyboard.Type("`prep.Configuration.SetDifficulty(\"challenging\"); prep.Configuration.AddScenarioPackage(\"modes/standard-scenario\"); prep.Configuration.RandomizeSector({}); prep.Council.UsePreset(\"default\"); prep.StartScenario()\n");
            RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000);
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            Assert.True(SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors);
            Assert.NotEmpty(G.World.All<Planet>());
            Assert.Equal(3, G.World.Only<Council>().Members.Count());
            Assert.NotEmpty(G.World.Only<TechSystem>().AllUnlocked);
        }

        private static void Type(Keyboard keyboard, string keys) => keyboard.Type(keys);

        private static bool RunUntil(Func<bool> done, int frames = 3000) => Frames.RunUntil(done, frames);

        private static string CurrentPage(PagedUI menu) => (menu.CurrentPage as PageScriptedInteraction)?.ScriptName;

        /// <summary>From the main menu to the mode cards: "New game" (the pad's A on the first option),
        /// then "I have played before", the first-game page's own callback.</summary>
        private static void ToTheModeCards(Keyboard keyboard, PagedUI menu)
        {
            Assert.IsType<PageMainMenu>(menu?.CurrentPage);
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageAskAboutFirstGame"));
            Type(keyboard, "`prep.UI.CurrentPage.FeedBreadcrumb(\"first_game:no\")\n`");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageSelectGameMode"));
        }

        /// <summary>Sets up a standard game through the pages from the mode cards on and starts it; returns
        /// the sector's seed.</summary>
        private string SetUpAndStartAGame(Keyboard keyboard, PagedUI menu)
        {
            // The standard card (the pad's A on the only card), no saves: the flow's pages follow.
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseDifficulty"));
            Type(keyboard, "`find_with_class(\"UIMDifficultySelect\").ReactToSelection(find_with_class(\"UIMDifficultySelect\").OfferedLevels[2])\n`{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseRaces"));
            Type(keyboard, "`races = find_with_class(\"UIMRaceSelection\"); races.SelectPerk([p for p in PerkKind.AllList if races.Council.HasActiveMember(p.Race)][0])\n`{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseSector"));
            var prep = SceneRoot.GetCurrentRoot<PreparationScene>().World.Only<Preparations>();
            var seed = prep.GameConfig.Sector.Seed;
            // A click hands the game to the mouse and keyboard; the console presses the page's Start.
            Type(keyboard, "{Mouse0}`[b for b in prep.UI.CurrentPage.OfferedButtons if b.IsRightAligned][0].Callback()\n`");
            Assert.True(RunUntil(() => prep.GameStarted));
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000), string.Join("\n", _exceptions));

            // The game opens with the briefing; its button closes it.
            var briefing = G.World.Only<Slipways.Toplevel.Preps.Views.Briefings.UIMBriefingWindow>();
            Type(keyboard, "`find_with_class(\"UIMBriefingWindow\").Discard()\n`");
            Assert.True(RunUntil(() => briefing.WasDiscarded));
            return seed;
        }

        [Fact]
        public void ANewGameIsSetUpThroughTheMenusPagesAndItsStatisticsSectorPageListsItsSeedAndMutators()
        {
            InstallDeveloperMode();
            // The pad, as the -controller argument turns it on: {JoystickButton0} presses its A button on
            // the item a page selects first, {JoystickButton7} its Start button (the page's Next).
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCards(keyboard, menu);
            var seed = SetUpAndStartAGame(keyboard, menu);

            // i opens the information tab; a click on its sector page's button turns to it.
            Type(keyboard, "i");
            BlkHVAnimButton sector = null;
            Assert.True(RunUntil(() => (sector = UnityEngine.Object.FindObjectsOfType<BlkHVAnimButton>().FirstOrDefault(b => b.ElementText("MainText")?.text == "SECTOR")) != null));
            var window = sector.GetComponentInParent<Slipways.Main.Stats.VStatusTab>();
            sector.SimulateClick();
            Assert.True(RunUntil(() => window.GetComponentsInChildren<BlkHVCopyableText>().Any(b => b.textInput.text == seed)));
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            var config = G.World.Only<Slipways.Toplevel.Governing.IGameGovernor>().GameConfig;
            Assert.Equal("reasonable", config.Difficulty.ID);
            Assert.Equal(seed, config.Sector.Seed);
            var council = G.World.Only<Slipways.Main.Empires.Races.Council>();
            Assert.Equal(3, System.Linq.Enumerable.Count(council.Members));
            Assert.Single(System.Linq.Enumerable.SelectMany(council.Members, m => m.SelectedPerks));
            // The sector page lists the sector's mutators (its type's, as a generated sector has it).
            Assert.NotEmpty(config.Sector.Mutators);
            var texts = window.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();
            Assert.All(config.Sector.Mutators, m => Assert.Contains(texts, t => t.Contains(m.Label)));
        }

        [Fact]
        public void OnAPadTheRacesPageRemovesARaceAndAddsAnother()
        {
            // The standard card (A) and the difficulty (Start); on the races page the D-pad up from the
            // footer's randomize button to the first race's perk, down back to randomize, up twice to the
            // first race's remove button and A, up to the races to add (a preview shows a race's name,
            // description, focus and offers), along them to the one that was not seated (the removed race
            // may come first) and A.
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);
            Press(keyboard, "{JoystickButton0}");
            Press(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseRaces"));
            var council = G.World.Only<Council>();
            var seated = Races(council);
            Press(keyboard, "{Axis7:1}");
            Assert.IsType<PerkKind>(Focused());
            Press(keyboard, "{Axis7:-1}");
            Assert.Equal("randomize", Focused());
            Press(keyboard, "{Axis7:1}");
            Press(keyboard, "{Axis7:1}");
            Press(keyboard, "{JoystickButton0}");
            Assert.Equal(2, council.Members.Count());
            var removed = seated.Except(Races(council)).Single();
            var added = Race.AllPlayable.Select(r => r.ID).Except(seated).Single();
            Press(keyboard, "{Axis7:1}");
            foreach (var step in new[] { "{Axis6:1}", "{Axis6:-1}", "{Axis6:-1}" })
                if ((Focused() as Race)?.ID != added)
                    Press(keyboard, step);
            var preview = UnityEngine.Object.FindObjectsOfType<HVRacePreview>().Select(p => p.infoText.text).ToArray();
            Press(keyboard, "{JoystickButton0}");
            Press(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseSector"), string.Join("\n", _exceptions));
            var offers = UnityEngine.Object.FindObjectsOfType<HVRaceOffers>();
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000), string.Join("\n", _exceptions));
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            Assert.Equal(3, G.World.Only<Council>().Members.Count());
            Assert.DoesNotContain(removed, Races(G.World.Only<Council>()));
            Assert.Contains(added, Races(G.World.Only<Council>()));
            Assert.Contains(preview, text => text.Contains(Race.All[added].LName.ToString().ToUpperInvariant())
                && text.Contains(Localization.L($"race.{added}.desc")) && text.Contains(Localization.L($"race.{added}.focus")));
            Assert.Empty(offers);
        }

        private static string[] Races(Council council) => council.Members.Select(m => m.Race.ID).ToArray();

        /// <summary>What the button the pad is on does (a race's button: its race).</summary>
        private static object Focused() => (((PadNavGroup)G.World.Only<PadStack>().Top).Selected?.Owner as BlkHVBaseButton)?.ReferenceId;

        [Fact]
        public void TheModeCardOffersTheModesSavedGames()
        {
            InstallDeveloperMode();
            Slipways.General.Features.FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCards(keyboard, menu);
            SetUpAndStartAGame(keyboard, menu);
            // A year skipped (Return) is autosaved in the mode's save folder.
            var save = G.World.Only<SavingLoading>().AutosavePath;
            Type(keyboard, "\n");
            Assert.True(RunUntil(() => File.Exists(save + ".info"), 2000));

            // The program started again: the card now offers the saved game, or a new one.
            EngineHost.LoadScene("InitializerScene");
            Assert.True(RunUntil(() => (menu = SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>())?.CurrentPage is PageMainMenu, 600));
            ToTheModeCards(keyboard, menu);
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => G.World.Any<UIMLoadOrStartPopup>() != null));
            Assert.Equal(save, Assert.Single(G.World.Only<UIMLoadOrStartPopup>().Saves).SavePath);
            // The popup's pad selects "Start new game" first.
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseDifficulty"));
            // The console's pick reaches this menu, not the first one, whose scripting engine this
            // menu restored.
            Type(keyboard, "`find_with_class(\"UIMDifficultySelect\").ReactToSelection(find_with_class(\"UIMDifficultySelect\").OfferedLevels[2])\n`");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<PreparationScene>().World.Only<Preparations>().GameConfig.Difficulty.ID == "reasonable", 300));
            // A click hands the program back to the mouse, which the next start remembers.
            Type(keyboard, "{Mouse0}");
            Assert.True(RunUntil(() => Slipways.Main.States.GameState.Current.InputMethod == Slipways.General.InputMethods.InputMethod.MouseKeyboard));
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
        }

        [Fact]
        public void OnAFreshProfileTheModeCardsPageBarOpensTheStatisticsAndEachOfItsTabs()
        {
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);

            // Y presses the page bar's Statistics, beside Back; then each tab in turn (the totals and the
            // achievements read the menu's game setup): up to the tab chooser, A, down to the tab, A.
            Press(keyboard, "{JoystickButton3}");
            var tabs = UnityEngine.Object.FindObjectsOfType<Slipways.General.UI.Comboboxes.BlkHVCombobox>().Single(c => "topCombo".Equals(c.ReferenceId)).Data;
            for (int tab = 1; tab < tabs.Options.Count; tab++)
            {
                foreach (var key in new[] { "{Axis7:1}", "{Axis7:1}", "{Axis7:1}", "{JoystickButton0}" }.Concat(Enumerable.Repeat("{Axis7:-1}", tab)))
                    Press(keyboard, key);
                Press(keyboard, "{JoystickButton0}");
                Assert.Same(tabs.Options[tab], tabs.SelectedOption);
            }
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            Assert.Equal(6, tabs.Options.Count);
        }

        [Fact]
        public void OnAPadTheSettingsWindowChangesASliderAndOkWritesTheSettings()
        {
            // As the -controller argument turns it on.
            FeatureFlags.ControllerSupport = true;
            try
            {
                var keyboard = new Keyboard();
                var menu = StartToTheMainMenu(keyboard);
                var settingsFile = Path.Combine(_persistent, "settings.json");
                Assert.False(File.Exists(settingsFile));

                // The Settings option, as its button's click runs it; then on the pad: down from the
                // language to the interface scale, one step right, and the OK button's shortcut.
                ((PageMainMenu)menu.CurrentPage).GenerateRawOptions().First(o => o?.Label.ToString() == "Settings").Callback();
                PadNavGroup window = null;
                RunUntil(() => (window = G.World.Any<PadStack>()?.Top as PadNavGroup)?.Owner is VSettingsWindow, 300);
                // The first press may only pick the default item (the language).
                for (int press = 0; press < 3 && window.Selected?.Owner is not BlkSlider; press++) Press(keyboard, "{Axis7:-1}");
                Press(keyboard, "{Axis6:1}");
                Press(keyboard, "{JoystickButton7}");
                keyboard.Keys.Add(-1);

                Assert.Empty(_exceptions);
                // One step of the scale's 5% steps up from 100%.
                Assert.Equal(1.05f, G.World.Only<UserSettings>().Get(SettingKinds.UIScale), 3);
                Assert.Contains("\"uiScale\":{\"$type\":\"Single\",\"$value\":1.05}", File.ReadAllText(settingsFile));
                // The OK button's click sound was played.
                var sounds = UnityEngine.Object.FindObjectOfType<AudioService>().GetComponents<AudioSource>();
                Assert.Contains(sounds, source => source.clip?.name == SoundCue.ButtonClick.EnumName);
            }
            finally
            {
                FeatureFlags.ControllerSupport = false;
            }
        }

        [Fact]
        public void OnAPadTheSettingsWindowStillTakesOkAfterALanguageIsPicked()
        {
            FeatureFlags.ControllerSupport = true;
            try
            {
                var keyboard = new Keyboard();
                var menu = StartToTheMainMenu(keyboard);
                var settingsFile = Path.Combine(_persistent, "settings.json");
                ((PageMainMenu)menu.CurrentPage).GenerateRawOptions().First(o => o?.Label.ToString() == "Settings").Callback();
                PadNavGroup window = null;
                RunUntil(() => (window = G.World.Any<PadStack>()?.Top as PadNavGroup)?.Owner is VSettingsWindow, 300);
                // The language combobox, as its list's pick sets it: the window rebuilds in the new language.
                G.World.Only<UserSettings>().Change(SettingKinds.Language, "english");
                EngineHost.RunFrames(30);
                Press(keyboard, "{JoystickButton7}");
                keyboard.Keys.Add(-1);

                Assert.Empty(_exceptions);
                Assert.True(File.Exists(settingsFile));
            }
            finally
            {
                FeatureFlags.ControllerSupport = false;
            }
        }

        private static void Press(Keyboard keyboard, string press) => keyboard.Press(press);
    }
}
