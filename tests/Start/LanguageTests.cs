using System.IO;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Races.Perks;
using Tests.Dorsadex;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // The texts of a game MainScene started: a language loaded over English, as the settings load
    // one, and what the game makes of the texts it shows.
    [Collection("Engine")]
    public class LanguageTests : StartedGame
    {
        public LanguageTests() : base(2024)
        {
        }

        [Fact]
        public void ATranslationsBlankRowLeavesTheEnglishText()
        {
            // A language pack in the persistent folder, its text for "Settings" left blank.
            var folder = Directory.CreateDirectory(Path.Combine(_persistent, "mods", "testlang")).FullName;
            File.WriteAllText(Path.Combine(folder, "lang.pkg.py"), "name = \"Test language\"\ncontents = [\"text.xlsx\"]\n");
            using (var sheet = File.Create(Path.Combine(folder, "text.xlsx")))
                ExcelDataSourceTests.Workbook("Text", new object[] { "ID", "Text" },
                    new object[] { "menu.option.new_game", "Nouvelle partie" }, new object[] { "menu.option.settings", null }).CopyTo(sheet);
            var setup = G.World.Services.Get<GameSetupService>();

            setup.LoadLanguage("mods/testlang/lang");
            var translated = (Localization.L("menu.option.new_game"), Localization.L("menu.option.settings"));
            setup.LoadLanguage("localization/english");

            Assert.Equal(("Nouvelle partie", "Settings"), translated);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheTemplateTagsReadAsText()
        {
            var text = G.Templating.ProcessString("Unlocks [[unlock:project.orbital_farm]] on [[ref:level.2]] planets"
                + "[[hidden:quality.orbital_farm]]: [[prop:slipway.range]] [[unit:10:slipway.range]], [[delta:-1$]]");

            Assert.StartsWith("Unlocks *Orbital farm* on *Successful* planets: slipway range 10, <nobr><color=", text);
            Assert.EndsWith(">-1</color> <space=-0.1em><sprite name=\"res_$\"></nobr>", text);
        }

        [Fact]
        public void APerksTooltipNamesItsRaceAndAWindowWithNoTitleShowsNoHeader()
        {
            var growers = PerkKind.All["growers"];
            Assert.Contains("Granted by: " + growers.Race.LReference, TooltipResolving.PerkTooltip(growers));

            // t opens the technology tab, whose window has a title and no text beside it.
            _keyboard.Keys.Add('t');
            EngineHost.RunFrames(30);
            Assert.DoesNotContain(Object.FindObjectsOfType<TMP_Text>(), t => t.text == "<uppercase></uppercase>");
            Assert.Empty(_exceptions);
        }
    }
}
