using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.GameData.Seeds;
using Slipways.Main;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Planets;
using Slipways.Main.Tutorials;
using Slipways.Main.Tutorials.LoopFinding;
using Slipways.Toplevel.Preps;
using Tests.Main.Jobs;
using Xunit;

namespace Tests.Start
{
    public partial class StartTests
    {
        [Fact]
        public void AFirstGameHasALoopNearTheStartAndOpensTheTutorialWhichItsFirstColonyCompletes()
        {
            // The pad, as the README plays a first game: A on "New game", A on "This is my first
            // game", then each page's Start.
            Slipways.General.Features.FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageAskAboutFirstGame"));
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseRaces"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseSector"));
            // The sector a player could type in on this page.
            SceneRoot.GetCurrentRoot<PreparationScene>().World.Only<Preparations>().GameConfig.Sector = new SectorSpec(9);
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000));

            // The planets surveyed at the start hold a loop the loop finder knows.
            var planets = G.World.All<Planet>().Cast<ILoopElement>().ToList();
            Assert.NotNull(G.World.Only<LoopFinder>().LookForLoop(G.World.Only<ConnectionKinds>().Slipway, planets));

            // A closes the briefing; the tutorial's box shows its first step, Y advances it.
            var box = G.World.Only<UIMTutorialBox>();
            Assert.Equal("Welcome", box.Contents.Header);
            Press(keyboard, "{JoystickButton0}");
            keyboard.Press("{JoystickButton3}", () => box.Contents.Header == "Settle a planet");
            Assert.Equal("Settle a planet", box.Contents.Header);

            // The first colony completes it, and Y closes the box; it counts as seen from now on.
            GameJobsTests.Colonize(null);
            keyboard.Press("{JoystickButton3}", () => box.WasDiscarded);
            keyboard.Keys.Add(-1);
            Assert.True(box.WasDiscarded);
            Assert.True(G.World.Only<TutorialManager>().WasSeen("first_game"));
            Assert.Empty(_exceptions);
        }
    }
}
