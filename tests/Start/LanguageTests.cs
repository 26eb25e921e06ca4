/*
 * Runs against a started game. Loading a language pack written to the persistent folder replaces
 * English texts but keeps English where a cell is blank. The templating turns tags, style markers,
 * emphasis and icon codes into TextMeshPro rich text. A perk tooltip and the technology window
 * show no raw markup or empty header. Every localization key the game builds at run time from its
 * content has an English row. Several tests also require that the base class's _exceptions stays
 * empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Meve.Enums;
using Meve.Utilities;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Empires.Views;
using Slipways.Main.GameActions;
using Slipways.Main.RunResults;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.Shelves;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Lenses;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Structures;
using TMPro;
using Tests.Dorsadex;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // The texts of a game MainScene started: a language loaded over English, as the settings load one,
    // English itself, and what the game makes of the texts it shows.
    [Collection("Engine")]
    public class LanguageTests : StartedGame
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own StartedGame setup
        /// with this argument.
        /// </summary>
        public LanguageTests() : base(2024)
        {
        }

        [Fact]
        public void ATranslationsBlankRowLeavesTheEnglishText()
        {
            // A language pack in the persistent folder, its text for "Settings" left blank.
            var folder = Directory.CreateDirectory(Path.Combine(_persistent, "mods", "testlang")).FullName;
            // The package file names the language and lists text.xlsx as its only contents.
            File.WriteAllText(Path.Combine(folder, "lang.pkg.py"), "name = \"Test language\"\ncontents = [\"text.xlsx\"]\n");
            // A sheet named Text with an ID and Text header and two rows, the second with a null
            // text.
            using (var sheet = File.Create(Path.Combine(folder, "text.xlsx")))
                ExcelDataSourceTests.Workbook("Text", new object[] { "ID", "Text" },
                    new object[] { "menu.option.new_game", "Nouvelle partie" }, new object[] { "menu.option.settings", null }).CopyTo(sheet);
            var setup = G.World.Services.Get<GameSetupService>();

            // The pack is named by its path under the persistent folder, without the .pkg.py
            // ending.
            setup.LoadLanguage("mods/testlang/lang");
            // Both texts are read while the pack is loaded, and English is reloaded before any
            // assertion, so the game is back in English even when an assertion fails.
            var translated = (Localization.L("menu.option.new_game"), Localization.L("menu.option.settings"));
            setup.LoadLanguage("localization/english");

            // The filled row is translated, and the blank one falls back to the English
            // "Settings".
            Assert.Equal(("Nouvelle partie", "Settings"), translated);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheTemplateTagsAndTheMarkupReadAsRichText()
        {
            // The hidden tag adds nothing, which is why "planets" is followed directly by the
            // colon. ref:level.2 reads as "Successful", prop gives a name, unit gives the number,
            // and delta gives a coloured value with a resource icon.
            var text = G.Templating.ProcessString("Unlocks [[unlock:project.orbital_farm]] on [[ref:level.2]] planets"
                + "[[hidden:quality.orbital_farm]]: [[prop:slipway.range]] [[unit:10:slipway.range]], [[delta:-1$]]");

            var highlighted = "Orbital farm".WithColor(UIColors.TextHighlight);
            // The prefix stops at "<color=" and the suffix starts after it, so the delta colour
            // value itself is not pinned.
            Assert.StartsWith($"Unlocks {highlighted} on {"Successful".WithColor(UIColors.TextHighlight)} planets: slipway range 10, <nobr><color=", text);
            Assert.EndsWith(">-1</color> <space=-0.1em><sprite name=\"res_$\"></nobr>", text);

            // A style marker (a marker in another one styled first), emphasis, an icon, a resource's
            // icon and a tinted icon; colons after words and lone asterisks stay.
            Assert.Equal($"{TextStyle.Comment.Apply(TextStyle.Good.Apply("-10%") + " of")} {"Amuun".WithColor(UIColors.TextHighlight)}: 12<sprite name=\"star\">"
                + $"<sprite name=\"separator\"> {Resource.Science.SpriteText}<sprite name=\"star\" tint=1> Granted by: x, 2 * 3, 1:2:3",
                G.Templating.ProcessString("[s:Comment][s:Good]-10%[/s] of[/s] *Amuun*: 12:star::separator: :S::^star: Granted by: x, 2 * 3, 1:2:3"));
            // A templater's own highlight colour.
            var templater = G.Templating.Templater();
            // A templater from Templater() takes its own HighlightColor, which here replaces
            // TextHighlight for *emphasis*.
            templater.Configure("HighlightColor", Color.red);
            Assert.Equal("Amuun".WithColor(Color.red), templater.ProcessString("*Amuun*"));
        }

        [Fact]
        public void APerksTooltipNamesItsRaceAndAWindowWithNoTitleShowsNoHeader()
        {
            var growers = PerkKind.All["growers"];
            var tooltip = TooltipResolving.PerkTooltip(growers);
            // Its markup became rich text.
            Assert.Contains($"<sprite name=\"separator\"> Granted by: {growers.Race.LName.WithColor(growers.Race.Assets.textColor).WithColor(UIColors.TextHighlight)}", tooltip);
            // No leftover [s: or [/s] markers, asterisk emphasis or :name: icon codes may remain.
            Assert.DoesNotMatch(@"\[/?s[:\]]|\*\w|:\w+:", tooltip);

            // t opens the technology tab, whose window has a title and no text beside it.
            _keyboard.Press("t");
            // Empty uppercase tags would be the text of a header with no title.
            Assert.DoesNotContain(Object.FindObjectsOfType<TMP_Text>(), t => t.text == "<uppercase></uppercase>");
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void EveryKeyBuiltAtRunTimeForTheContentHasAnEnglishRow()
        {
            // Each key as its site builds it from the loaded content and the game's own kinds.
            var keys = new List<string> { "structure.cant_afford", "button.yes", "button.no",
                "mods.tooltip.enable_disable", "mods.tooltip.move_up", "mods.tooltip.move_down",
                "planet.context.single", "planet.context.many", "structure.context.single", "structure.context.many" };
            // Each scripted action needs its typed ID and an action.<id>.desc key.
            foreach (var action in ScriptedActionSpec.All.Values)
                keys.AddRange(new[] { action.TypedID, "action." + action.ID + ".desc" });
            foreach (var structure in StructureKind.All.Values)
                keys.AddRange(new[] { structure.TypedID, structure.TypedID + ".desc" });
            keys.AddRange(Resource.All.Values.Select(resource => $"resource.{resource.ID}.desc"));
            keys.AddRange(Race.All.Values.SelectMany(race => new[] { $"race.{race.ID}.desc", $"race.{race.ID}.focus" }));
            // An industry whose name is hidden hides its description too.
            keys.AddRange(IndustryKind.All.Values.Where(industry => industry.LName != "").Select(industry => $"industry.{industry.ID}.desc"));
            // Field reads the private TabTooltips table, whose values are tab names.
            keys.AddRange(Field<Dictionary<int, string>>(typeof(VTabButton), "TabTooltips").Values.Select(tab => "ui.bottom_tab." + tab));
            keys.AddRange(G.World.Only<UIMShelf>().Buttons.Select(button => $"ui.button.{button.ButtonID}.tooltip"));
            keys.AddRange(new[] { "include_known", "include_quirks" }.Select(filter => $"ui.stats.filter.{filter}"));
            // OdoStat enum names are turned into snake case, as the stats window builds them.
            keys.AddRange(RichEnum.AllValuesOfType<OdoStat>().Select(stat => $"ui.odo.stat.{IdentifierStyles.ToSnake(stat.EnumName)}"));
            // The sandbox context is looked up under the endless key.
            keys.AddRange(Field<Dictionary<string, string[]>>(typeof(StatsAchievementsWindow), "OdoContextsByMode").Values.SelectMany(contexts => contexts)
                .Select(context => $"ui.odo.maxes_in_{(context == "sandbox" ? "endless" : context)}"));
            keys.AddRange(RichEnum.AllValuesOfType<FlowCategory>().Select(category => "flow_category." + IdentifierStyles.ToSnake(category.EnumName)));
            keys.AddRange(PlanetKind.All.Values.Select(kind => $"planet_kind.{kind.ID}").Concat(TechKind.All.Values.Select(tech => "tech." + tech.ID))
                .Concat(PerkKind.All.Values.Select(perk => perk.TypedID)).Concat(ProjectKind.All.Values.Select(project => project.TypedID))
                .Concat(IndustryKind.All.Values.Where(industry => industry.LName != "").Select(industry => industry.TypedID)));
            keys.AddRange(RichEnum.AllValuesOfType<PotentialSize>().Select(size => $"signal.size.{size.GroupName}.desc")
                .Concat(RichEnum.AllValuesOfType<ViewMode>().Select(mode => "ui.lens." + mode.ViewID))
                .Concat(DifficultyLevel.BasicLevels.Select(level => "difficulty." + level.ID + ".tooltip"))
                .Concat(SettingKinds.All.Where(setting => setting.LabelOverride == null).Select(setting => $"setting.{setting.ID.ToSnake()}")));

            // Joining the untranslated keys and comparing with an empty string makes a failure
            // list every missing key at once.
            Assert.Equal("", string.Join(" ", keys.Where(key => !Localization.IsTranslated(key))));
        }

        /// <summary>
        /// Reads a non-public static field by reflection. A wrong name makes GetField return null
        /// and the test fail with NullReferenceException.
        /// </summary>
        private static T Field<T>(System.Type type, string name) =>
            (T) type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }
}
