using System.IO;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Tests.Dorsadex;
using Xunit;

namespace Tests.Start
{
    // A language loaded over English in a game MainScene started, as the settings load one.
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
    }
}
