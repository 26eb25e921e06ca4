/*
 * Catches errors and exceptions from Unity's log, records them and tells interested models. On the
 * first one it writes a zipped bug report to the desktop and opens a modal bug window. BugCatcher
 * is a static singleton hooked to Application.logMessageReceived. Models implementing IBugAware
 * are notified and may add entries to the zip, as BugScreenshots does with a screenshot.
 * HVBugWindow shows the report and adds a UILocker tied to its own lifetime, which disables
 * actions, saving and tooltips until the window closes. ManualBugReport lets F8 trigger the same
 * report and window by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Platforms;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Loading;
using Slipways.Loading.Views;
using Slipways.Main.Commands;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Scripts.Consoles;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Slipways.General.Bugs
{
    public class BugCatcher
    {
        /// <summary>
        /// Created once by Install and shared process-wide; Get returns null until Install has run.
        /// </summary>
        static BugCatcher s_instance;
        
        /// <summary>
        /// Holds every error kept since the last Install and is used to skip entries identical to
        /// one already caught.
        /// </summary>
        List<CaughtError> _caughtBugs = new List<CaughtError>();
        Latch<bool> _bugDetected = false;
        bool _quietMode;

        public struct CaughtError
        {
            public bool manuallyTriggered;
            public string message;
            public string stacktrace;
            public bool firstErrorThisRun;
        }

        public static void Install()
        {
            // The log handler is subscribed only on the first Install, so repeated calls reset
            // state without adding a second subscription.
            if (s_instance == null)
            {
                s_instance = new BugCatcher();
                Application.logMessageReceived += s_instance.LookForTrouble;
            }

            s_instance.Reinitialize();
        }

        /// <summary>
        /// Quiet mode drops all log entries until the next Install calls Reinitialize.
        /// </summary>
        public static void SilenceUntilReload()
        {
            if (s_instance != null)
            {
                s_instance._quietMode = true;
            }
        }
        
        public static BugCatcher Get()
        {
            return s_instance;
        }

        void Reinitialize()
        {
            _caughtBugs.Clear();
            _bugDetected = false;
            _quietMode = false;
        }

        void LookForTrouble(string message, string stacktrace, LogType type)
        {
            if (G.World?.Any<ModList>()?.DeveloperMode == true)
            {
                // This screws up the Unity debugger
                return;
            }

            if (_quietMode)
            {
                return;
            }

            // Warnings and plain log messages never get past this check, including the warnings
            // this class writes about its own failures.
            if (type == LogType.Exception || type == LogType.Error)
            {
                if (ShouldBeIgnored(message, stacktrace))
                {
                    return;
                }

                // Only the error with first set gets the report file and the window; later errors
                // in the same run are only recorded and broadcast.
                var first = _bugDetected.WasNot(true);
                var bug = new CaughtError()
                {
                    message = message,
                    stacktrace = stacktrace,
                    firstErrorThisRun = first
                };
                // Struct equality compares every field, both the texts and the flags, so only an
                // exact match counts as already caught.
                if (_caughtBugs.Contains(bug))
                {
                    return;
                }
                _caughtBugs.Add(bug);
                NotifyInterestedParties(bug);
                if (first)
                {
                    var report = WriteBugReport(bug);
                    PopupBugWindow(bug, report);
                }
            }
        }

        /// <summary>
        /// A manual report skips the filtering, deduplication and listener notification that logged
        /// errors go through. With no stacktrace, the window omits the trace section, and
        /// manuallyTriggered makes Restart just close it.
        /// </summary>
        public void MakeManualReport()
        {
            var bug = new CaughtError()
            {
                message = "Manual bug report",
                manuallyTriggered = true
            };
            var report = WriteBugReport(bug);
            PopupBugWindow(bug, report);
        }

        public struct BugReport
        {
            public string filePath;
            public string fileName;
        }
        
        /// <summary>
        /// Drops a logged error whose message contains or starts with one of these fixed strings,
        /// before it is recorded or reported.
        /// </summary>
        public static bool ShouldBeIgnored(string message, string stack)
        {
            if (message.Contains("RI.Hid"))
            {
                return true;
            }

            if (message.Contains("FMOD failed"))
            {
                return true;
            }

            if (message.StartsWith("<I>"))
            {
                return true;
            }

            if (message.StartsWith("GetPointerTouchInfo"))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// The sequence is empty when no world exists yet, and it holds only initialized models, so
        /// half-built ones are not called.
        /// </summary>
        IEnumerable<IBugAware> GetBugAwares() =>
            (G.World?.All<IBugAware>() ?? Enumerable.Empty<IBugAware>())
            .Where(m => ((IModel)m).IsInitialized);

        void NotifyInterestedParties(CaughtError err)
        {
            foreach (var listener in GetBugAwares())
            {
                // Each listener is isolated, so one that throws does not stop the rest from being
                // told.
                try
                {
                    listener.BugEncountered(err);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"{listener} threw an exception from .BugEncountered().");
                    Debug.LogWarning(e);
                }
            }
        }

        void PopupBugWindow(CaughtError err, BugReport? report)
        {
            try
            {
                // With no services yet, views is null and the spawn throws; the catch turns that
                // into a warning rather than a new logged error.
                HVBugWindow.Spawn(G.Services?.Get<ViewSystem>(), new HVBugWindow.Settings()
                {
                    error = err,
                    report = report
                });
            }
            catch (Exception e)
            {
                Debug.LogWarning("Unable to show bug UI:" + e);
                Debug.LogWarning(e);
            }
        }

        BugReport? WriteBugReport(CaughtError err)
        {
            // With the flag off no file is written, and the window leaves out the line naming the
            // saved file.
            if (!FeatureFlags.WriteBugReports)
            {
                return null;
            }

            var dateTime = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            // The timestamp only goes down to the second, so two reports within one second share a
            // name and FileMode.Create overwrites the earlier one.
            var filename = "slipways-bug-" + dateTime + ".zip";
            var fullName = Path.Combine(PlatformDependent.DesktopPath, filename);

            try
            {
                using (var stream = File.Open(fullName, FileMode.Create, FileAccess.ReadWrite))
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // Each entry stream is closed before the next CreateEntry, because a
                    // ZipArchive in Create mode allows only one open entry at a time.
                    using (var entryStream = zip.CreateEntry("stack.txt").Open())
                    using (var writer = new StreamWriter(entryStream, Encoding.UTF8))
                    {
                        writer.WriteLine("LAST ACTION:");
                        writer.WriteLine(DescribeLastPlayerAction());
                        writer.WriteLine("LAST STACKTRACE:");
                        writer.WriteLine(err.message);
                        writer.WriteLine(err.stacktrace);
                    }

                    var logfile = PlatformDependent.PlayerLogLocation;
                    if (File.Exists(logfile))
                    {
                        // FileShare.ReadWrite on the file stream below lets the log be read while
                        // the running player still holds it open for writing.
                        using (var entryStream = zip.CreateEntry("logs.txt").Open())
                        using (var fileStream = File.Open(logfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            fileStream.CopyTo(entryStream);
                        }
                    }

                    foreach (var listener in GetBugAwares())
                    {
                        try
                        {
                            listener.AugmentBugReport(err, zip);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning($"Bug aware {listener} failed writing to the bug report file.");
                            Debug.LogWarning(e);
                        }
                    }
                }

                // This is returned only after the archive is disposed, so the zip is complete on
                // disk when the window names it.
                return new BugReport
                {
                    filePath = fullName,
                    fileName = Path.GetFileName(fullName)
                };
            }
            catch (Exception e)
            {
                // Any failure yields null, and the bug window still opens, just without the file
                // notice.
                Debug.LogWarning($"Failed to write bug file at '{fullName}':");
                Debug.LogException(e);
                return null;
            }
        }

        string DescribeLastPlayerAction()
        {
            var world = G.World;
            if (world == null)
            {
                return "Error occured before world initialized.";
            }
            
            try
            {
                // Any exception while looking up or formatting the last command is turned into
                // text, so the report can still be written.
                var lastAction = world.Only<CommandIssuer>().LastExplicitCommand;
                return G.Services.Get<DebugFormattingService>().FormatObjectLong(lastAction).StripTags();
            }
            catch (Exception e)
            {
                return "Exception while trying to get last action: " + e.Message;
            }
        }
    }

    [Transient]
    public class BugScreenshots : Model, IBugAware
    {
        public void BugEncountered(BugCatcher.CaughtError bug)
        {
            // nothing to do
        }

        /// <summary>
        /// Adds the current screen as a JPEG at quality 80 to the open report archive. The entry
        /// stream is closed before returning, so later listeners can add entries.
        /// </summary>
        public void AugmentBugReport(BugCatcher.CaughtError bug, ZipArchive reportFile)
        {
            var screenshot = ScreenCapture.CaptureScreenshotAsTexture();
            using (var entryStream = reportFile.CreateEntry("screenshot.jpg").Open())
            {
                var screenshotBytes = screenshot.EncodeToJPG(80);
                entryStream.Write(screenshotBytes, 0, screenshotBytes.Length);
            }
        }
    }
    
    [NoPrefab]
    public class HVBugWindow : HeadlessView
    {
        public class Settings
        {
            public BugCatcher.CaughtError error;
            public BugCatcher.BugReport? report;
        }

        Settings _settings;

        public override Transform DetermineHost()
        {
            // GetIfAvailable lets this work before the canvas service exists. The fallback is the
            // scene canvas named Canvas, and First throws if there is none.
            var layer = Services.GetIfAvailable<CanvasService>()?.Layer(CanvasLayer.Messages);
            if (layer != null)
            {
                return layer;
            }
            return FindObjectsOfType<Canvas>()
                .First(c => c.gameObject.name == "Canvas")
                .transform;
        }
        
        public static HVBugWindow Spawn(ViewSystem views, Settings settings)
        {
            var view = views.SpawnHeadless<HVBugWindow>();
            view.Setup(settings);
            return view;
        }

        void Setup(Settings settings)
        {
            _settings = settings;
            // The dismissal hook returns false for every event, leaving the Restart and Quit
            // buttons as the way to act on the window.
            HVDialogWindow.Spawn(this, GenerateBlocks(settings), 700,
                new HVDialogWindow.Settings
                {
                    modal = new HVModalBlocker.Settings
                    {
                        whenDismissed = _ => false
                    }
                })
            .ListenToActions(ReactToAction, this);

            // The locker listens for this view's discard, so its game-state overrides lift when
            // the window closes.
            World.Add(new UILocker(this));

            // Removes any loading cover and hides root objects named LoadingCanvas, so the window
            // is not left behind a loading screen when the error happens during loading.
            World.Any<LoadingCover>()?.Discard();
            SceneManager.GetActiveScene().GetRootGameObjects()
                .Where(gob => gob.name == "LoadingCanvas")
                .ForEach(gob => gob.SetActive(false));
        }

        IEnumerable<IUIBlock> GenerateBlocks(Settings settings)
        {
            yield return new BWindow(Localization.LS("menus.window.bug", "Oops! That's a bug!"), "variant", BWindow.Big);
            // The desktop file notice appears only when a report was written; BButtonHolder and
            // the Block.End below bracket it.
            if (settings.report is BugCatcher.BugReport br)
            {
                yield return new BButtonHolder();
                yield return Block.Text($"Sorry! We saved a file called *{br.fileName}* to your desktop. Please post it in *#bugs* on the Slipways Discord server or send it to *support@game-studio.example* and we'll get right on it!", style: TextStyle.LightLeft);
                yield return Block.End();
            }
            // This padding container stays open until the Block.End after the stack trace section.
            yield return new BGenericContainer("padding", new Vector4(4, 8, 4, 8));

            if (!settings.error.manuallyTriggered)
            {
                yield return Block.Text(
                    "Your game was saved right before the bug, so you should be able to continue (though if you do the same action, the bug is likely to occur again)." +
                    "You can now restart from the main menu, or quit the game.", style: TextStyle.LightLeft);
            }
            // Manual reports have no stacktrace, so they skip this section. The background
            // container and the scroller are each closed by one of the two Block.End calls below.
            if (settings.error.stacktrace != null)
            {
                yield return Block.Space(16);
                yield return new BGenericContainer("bg", Color.black.WithAlpha(0.5f), "padding", new Vector4(0, 8, 0, 0));
                yield return new BScroller(240);
                var text = Services.Get<DebugFormattingService>().FormatError(settings.error.message, settings.error.stacktrace, true, false);
                text = text.Aligned().WithSize(0.85f);
                yield return Block.Text(text, 10, style: TextStyle.Light);
                yield return Block.End();
                yield return Block.End();
            }
            yield return Block.End();
            yield return Block.Space(5);

            foreach (var block in new BButtonPanel()
                .Button("restart", -20, "Restart")
                .Button("quit", -20, "Quit")
                .ButtonHeight(0.8f)
                .WrapForWindowBottom())
            {
                yield return block;
            }
        }

        void ReactToAction(object action)
        {
            if (action is "restart")
            {
                // A manual report only closes the window, and with it the UILocker; a real error
                // reloads through PreparationScene.
                if (_settings.error.manuallyTriggered)
                {
                    Discard();
                }
                else
                {
                    LoadingScene.Load("PreparationScene");
                }
            }

            if (action is "quit")
            {
                PlatformDependent.QuitApplication();
            }
        }
    }

    public class UILocker : Model, IStateSource
    {
        IEventSource _owner;

        /// <summary>
        /// With a null owner, or one that is neither a view nor a model, the locker is never
        /// discarded automatically.
        /// </summary>
        public UILocker(IEventSource owner = null)
        {
            _owner = owner;
        }

        protected override void OnInitialize()
        {
            if (_owner is IView view)
            {
                view.ListenTo(Meve.Worlds.Views.View.Events.AfterViewDiscarded, Discard, this);
            }
            else if (_owner is IModel model)
            {
                model.ListenTo(Model.Events.AfterDiscarded, Discard, this);
            }
        }

        public GameStateOverrides DesiredGameState()
        {
            // While this model exists, the override disables all actions, blocks saving and
            // suppresses tooltips.
            return GameStateOverrides.Make(100)
                .DisableAllActions()
                .BlockSaving()
                .SuppressTooltips();
        }
    }

    [Transient]
    public class ManualBugReport : Model, IGlobalKeyHandler
    {
        public InteractionLayer InteractionLayer => InteractionLayer.AlwaysAvailable;
        
        public UIResult Handle(UIEvent evt)
        {
            if (FeatureFlags.Beta)
            {
                return UIResult.Ignored;
            }

            // Only a key-down of F8 triggers a report. Every other event, and every event when
            // FeatureFlags.Beta is set, passes through as Ignored.
            if (evt is UIEKeyDown kd && kd.Key == KeyCode.F8)
            {
                Debug.Log("Making manual report.");
                BugCatcher.Get().MakeManualReport();
                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }
    }
}
