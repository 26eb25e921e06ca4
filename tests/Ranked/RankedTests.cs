using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Meve.Worlds.Scenes;
using Microsoft.AspNetCore.Builder;
using Slipways.General;
using Slipways.General.UI.Paged;
using Slipways.Loading;
using Slipways.Main;
using Slipways.Main.Empires;
using Slipways.Main.Endgame;
using Slipways.Menus.InteractivePages;
using Slipways.Menus.TechnicalPages;
using Slipways.Toplevel.Preps;
using Slipways.Toplevel.Ranked;
using Slipways.Toplevel.Ranked.API;
using Slipways.Toplevel.Ranked.Views;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Ranked
{
    // The ranked mode against the ranked server stand-in (stubs/RankedServer), started in-process
    // on a free loopback port; RANKED_API_HOST points the game at it.
    [Collection("Engine")]
    public class RankedTests : IDisposable
    {
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "ranked-tests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _exceptions = new List<string>();
        private readonly List<string> _log = new List<string>();
        private WebApplication _server;
        private readonly Tests.Start.Keyboard _keyboard = new Tests.Start.Keyboard();

        private void Logged(string message, string stackTrace, LogType type)
        {
            _log.Add(message);
            if (type == LogType.Exception || message.Contains("Exception")) _exceptions.Add(message + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Logged;
            _keyboard.Keys.Add(-1);
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                UnityEngine.Object.Destroy(root);
            EngineHost.RunFrame();
            // Off the frame loop's context, which no longer runs.
            if (_server != null) System.Threading.Tasks.Task.Run(() => _server.StopAsync()).Wait();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            Environment.SetEnvironmentVariable("RANKED_API_HOST", null);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts the game to its main menu with the ranked API at the given port.</summary>
        private void StartToTheMainMenu(int port)
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            Environment.SetEnvironmentVariable("RANKED_API_HOST", $"http://127.0.0.1:{port}");
            Application.logMessageReceived += Logged;
            EngineHost.Setup(_keyboard);
            EngineHost.LoadScene("InitializerScene");
            RunUntil(() => Menu()?.CurrentPage is PageMainMenu, 600);
        }

        private static PagedUI Menu() => SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>();

        private static void RunUntil(Func<bool> done, int frames) => Frames.RunUntil(done, frames);

        /// <summary>Opens the ranked page as a finished ranked game returns to it (its breadcrumb).</summary>
        private static UIMRankedSelector OpenTheRankedPage(Func<bool> done)
        {
            LoadingScene.Load("PreparationScene", new PreparationScene.Config { Breadcrumbs = { "modes/ranked" } });
            RunUntil(() => G.World?.Any<UIMRankedSelector>() != null && done(), 3000);
            return G.World.Only<UIMRankedSelector>();
        }

        [Fact]
        public void AFinishedRankedGamesResultIsSubmittedAndShownAtItsPlace()
        {
            int port = FreePort();
            _server = RankedServer.Server.Start(port, null);
            StartToTheMainMenu(port);
            var api = G.Services.Get<APIService>();
            int week = RankedServer.Server.CurrentWeek();
            string seed = RankedServer.Server.SeedFor(week, 1);

            // What a finished ranked game of this week leaves: its final save and a pending result.
            var result = GameResult.From(new Dictionary<object, object>
            {
                ["mode"] = "ranked", ["week"] = week, ["difficulty"] = 1, ["seed"] = seed, ["score"] = 450,
                ["playerID"] = api.GetPlayerID(), ["gameID"] = "game-1", ["status"] = GameResult.StatusPending,
            });
            Directory.CreateDirectory(Path.GetDirectoryName(result.GetFinalSavePath()));
            File.WriteAllText(result.GetFinalSavePath(), "{}");
            result.SaveToDisk();

            // The page fetches the week, submits the pending result (and its save), then shows it.
            var page = OpenTheRankedPage(() => G.World.Only<UIMRankedSelector>().Page?.PlayerInfo.HasOfficialResult == true).Page;

            Assert.Empty(_exceptions);
            Assert.Equal(seed, page.SeedInfo.seed);
            Assert.Equal(1, page.PlayerInfo.Place);
            var own = Assert.Single(page.PlayerInfo.ScoresAround);
            Assert.True(own.yours);
            Assert.Equal(450, own.score);
            Assert.False(File.Exists(result.GetFinalSavePath()));

            // The player names themselves in the name dialog (the table's edit button): the name's
            // rule drops the '-', and the table shows the name the server keeps.
            HVChangeNameDialog.Spawn(G.Services.Get<global::Meve.Worlds.Views.ViewSystem>());
            EngineHost.RunFrames(5);
            _keyboard.Press("Ann-B 2\n", () => G.World.Only<UIMRankedSelector>().Page?.PlayerInfo.ScoresAround[0].name != null, 3000);

            Assert.Empty(_exceptions);
            Assert.Equal("AnnB 2", G.World.Only<UIMRankedSelector>().Page.PlayerInfo.ScoresAround[0].name);
            Assert.Equal("AnnB 2", api.GetPlayerName());
        }

        [Fact]
        public void ARankedGameEndsByTheRankedRuleAfterItsTwentyYears()
        {
            int port = FreePort();
            _server = RankedServer.Server.Start(port, null);
            StartToTheMainMenu(port);

            // The page's "Play this week" (its button's handler) once the week is fetched.
            OpenTheRankedPage(() => G.World.Only<UIMRankedSelector>().Page != null);
            Menu().CurrentPage.OfferedButtons.Single(b => b.IsRightAligned).Callback();
            RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000);

            // The second colony tells not the standard goal, which a ranked game does not play; its
            // event is answered.
            Tests.Main.Jobs.GameJobsTests.Colonize(null);
            Tests.Main.Jobs.GameJobsTests.Colonize(null);
            Assert.False(G.World.Only<Slipways.Main.Empires.Messages.Messaging>().IsMessageShowing("goal_message"));
            var derelict = G.World.Only<Slipways.Main.Events.ScriptedEventOp>();
            derelict.Select(derelict.Event.Choices.First());

            // Return skips a year, until the game ends.
            var time = G.World.Only<Empire>().Time;
            for (int year = 0; year < 25 && G.World.Any<GameEnd>() == null; year++)
            {
                int turn = time.NormalizedTurn;
                _keyboard.Press("\n", () => time.NormalizedTurn != turn, 600);
                EngineHost.RunFrames(60);
            }

            Assert.Empty(_exceptions);
            Assert.Equal("ranked_end", G.World.Only<GameEnd>().Result.Outcome);
            Assert.Equal(20, time.NormalizedTurn);
        }

        [Fact]
        public void WithTheServerUnreachableTheRankedPageSaysSoAndTheMenuGoesOn()
        {
            // Nothing listens on this port.
            StartToTheMainMenu(FreePort());

            var selector = OpenTheRankedPage(() => _log.Any(l => l.Contains("Error when contacting")));
            EngineHost.RunFrames(10);

            Assert.Empty(_exceptions);
            Assert.Null(selector.Page);
            var cover = G.Services.Get<global::Meve.Worlds.Views.ViewSystem>().HeadlessViews<HVNetworkOpCover>().Single();
            Assert.Contains(Slipways.General.Localizations.Localization.L("menus.ranked.unable_to_connect"), cover.infoText.text);
            // Back to the game modes, as the player goes on.
            Menu().ResetAndGoBack();
            RunUntil(() => Menu().CurrentPage is PageScriptedInteraction { ScriptName: "PageSelectGameMode" }, 300);
            Assert.Empty(_exceptions);
            Assert.Equal("PageSelectGameMode", Assert.IsType<PageScriptedInteraction>(Menu().CurrentPage).ScriptName);
        }
    }
}
