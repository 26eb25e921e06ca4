/*
 * In-game developer console that runs Python through ScriptingService and prints results and
 * intercepted log messages into a scrolling rich-text buffer. Commands arrive from the input
 * field, from the SentCommand event, or as objects sent through SentForDebugging. Each successful
 * result is stored as the script globals last and rN, and rN becomes the formatting
 * self-reference, so links in the printed result are expressions on that name. A static hook on
 * Unity's log forwards messages to the most recently initialised console, which shows each
 * distinct error once, opens itself and reports the error to an AutoSaver if one exists. While it
 * is visible it claims most key and mouse events, and it keeps a capped command history in a text
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IronPython.Runtime.Exceptions;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Bugs;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.UI;
using Slipways.Loading.Views;
using Slipways.Main.Persistence;
using Slipways.Main.Scripts.Compat;
using Slipways.Main.SpecOps;
using Slipways.Main.States.Interactions;
using Slipways.Toplevel.Governing;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Scripts.Consoles
{
    public class HVScriptConsole : HeadlessView, IGlobalKeyHandler, IInteractionLayerMember
    {
        public UnityEngine.UI.ScrollRect scroll;
        public TMPro.TMP_InputField input;
        public TMPro.TMP_Text bufferText;
        /// <summary>
        /// Maximum number of history entries; the oldest entry is dropped first.
        /// </summary>
        private const int HistoryLimit = 100;
        /// <summary>
        /// A relative path, so it is resolved against the process working directory.
        /// </summary>
        private const string HistoryFile = "history.txt";

        private ScriptingService _scripting;
        private DebugFormattingService _formatting;

        /// <summary>
        /// Hides the base member and tracks the state last set through SetVisible.
        /// </summary>
        public new bool IsVisible { get; private set; }

        public List<string> History { get; private set; } = new List<string>();
        /// <summary>
        /// Number used for the next rN result name; it restarts at 1 when the buffer is cleared, so
        /// later results reuse r1, r2 and so on.
        /// </summary>
        private int _resultCounter = 1;
        /// <summary>
        /// Formatted error texts already shown, used to print each distinct error once and to tell
        /// whether an error is the first one seen by this console.
        /// </summary>
        private HashSet<string> _alreadyLoggedErrors = new HashSet<string>();

        /// <summary>
        /// Function keys are returned as Ignored even while the console is open, so the console
        /// does not claim them.
        /// </summary>
        public static readonly UnityEngine.KeyCode[] IgnoredKeys = {
            UnityEngine.KeyCode.F1,
            UnityEngine.KeyCode.F2,
            UnityEngine.KeyCode.F3,
            UnityEngine.KeyCode.F4,
            UnityEngine.KeyCode.F5,
            UnityEngine.KeyCode.F6,
            UnityEngine.KeyCode.F7,
            UnityEngine.KeyCode.F8,
            UnityEngine.KeyCode.F9,
            UnityEngine.KeyCode.F10,
            UnityEngine.KeyCode.F11,
            UnityEngine.KeyCode.F12,
        };

        /// <summary>
        /// The console that receives intercepted log messages; each newly initialised console
        /// replaces it.
        /// </summary>
        private static HVScriptConsole s_instance = null;

        public static class Events
        {
            public static readonly Event<object> SentForDebugging = new Event<object>("SentForDebugging");
            public static readonly Event<string> SentCommand = new Event<string>("SentCommand");
        }

        public override Transform DetermineHost()
            => Services.Get<CanvasService>().Layer(CanvasLayer.Messages);

        /// <summary>
        /// Services are looked up and events subscribed before the console hides itself, and
        /// SetVisible(false) also deactivates the GameObject. The intro lines and the log hook come
        /// last.
        /// </summary>
        protected override void OnInitialize()
        {
            _scripting = Services.Get<ScriptingService>();
            _formatting = Services.Get<DebugFormattingService>();
            World.EventSystem.ListenTo<object>(EventSelector.AllThings(), Events.SentForDebugging, this, PopupSent);
            World.EventSystem.ListenTo<string>(EventSelector.AllThings(), Events.SentCommand, this,
                cmd => ExecuteCommand(cmd));

            SetVisible(false);

            WriteToBuffer("Development console - press ` <tilde> to close, Ctrl+L to clear contents.");
            WriteToBuffer("Type any Python command or expression to execute it.");
            WriteToBuffer("Ctrl+Click on objects to summon them into the console.");
            WriteToBuffer(TextStyle.Subdued.Apply("======================================="));
            RegisterLogIntercept();
        }

        private void RegisterLogIntercept()
        {
            // In case multiple scriptcons are kept around across restarts
            if (s_instance == null)
            {
                // Removing the handler before adding it keeps the static handler from being
                // attached twice.
                Application.logMessageReceived -= StaticLogIntercept;
                Application.logMessageReceived += StaticLogIntercept;
            }

            s_instance = this;
        }

        private static void StaticLogIntercept(string condition, string stacktrace, LogType type)
        {
            // Messages are forwarded only while the console belongs to the current world, so a
            // console left over from an earlier world stays quiet.
            if (s_instance != null && s_instance.World == G.World)
                s_instance.LogIntercept(condition, stacktrace, type);
        }

        private void LogIntercept(string message, string stacktrace, LogType type)
        {
            string prefix = message;
            if (type == LogType.Error || type == LogType.Exception)
            {
                // Check if bug should be ignored
                if (BugCatcher.ShouldBeIgnored(message, stacktrace))
                    return;
                // Formatting also stores the full stack trace in script scope, which happens
                // before the duplicate check below.
                prefix = TextStyle.ConsoleErrorHeader.Apply("\nERROR CAUGHT:\n") +
                         FormatAndStoreExceptionText(message, stacktrace);

                // A repeated error is dropped here, before any buffer write, forced display or bug
                // report.
                if (_alreadyLoggedErrors.Contains(prefix))
                    return;
                _alreadyLoggedErrors.Add(prefix);
            }

            if (type == LogType.Warning)
                prefix = TextStyle.LogWarning.Apply(prefix);
            else if (type == LogType.Error || type == LogType.Exception)
                prefix = TextStyle.Bad.Apply(prefix);
            else
                prefix = TextStyle.Subdued.Apply(prefix);

            WriteToBuffer(prefix);

            // Force display the console for errors
            if (type == LogType.Error || type == LogType.Exception)
            {
                SetVisible(true);
            }

            if (type == LogType.Error || type == LogType.Exception)
            {
                // firstErrorThisRun is true only when this error has just become the set's single
                // entry.
                World.Any<AutoSaver>()?.BugEncountered(new BugCatcher.CaughtError
                {
                    manuallyTriggered = false,
                    firstErrorThisRun = _alreadyLoggedErrors.Count == 1,
                    message = message,
                    stacktrace = stacktrace,
                });
            }
        }

        /// <summary>
        /// Builds two renderings of the error. The inline one is returned for the buffer, and the
        /// full one is stored in the script variable error_stacktrace as a PreformattedString that
        /// Preformatted passes through unchanged. Each new error overwrites that variable, so the
        /// link text always names the latest one.
        /// </summary>
        private string FormatAndStoreExceptionText(string message, string stacktrace)
        {
            var df = Services.Get<DebugFormattingService>();
            var inlineFormatted = df.FormatError(message, stacktrace, false, true);
            var fullFormatted = df.FormatError(message, stacktrace, true, false);
            _scripting.Scope.SetVariable("error_stacktrace", new PreformattedString(fullFormatted));
            string link = "<link=\"error_stacktrace\">[s:BlueLink]Click here to see full stacktrace.[/s]</link>";
            string unusable_msg = TextStyle.Subdued.Apply("Type *restart()* to recover if this error made the game unusable.");
            string pregnant_pause = G.Templating.ProcessString(new[] {link, unusable_msg}.JoinToString("\n"));
            return Meve.Utilities.RichText.Paragraphs(new List<string> {inlineFormatted, pregnant_pause}, .4f);
        }

        //  VISIBILITY

        public void BumpKeyHandler()
        {
            World.Any<GlobalKeyHandlers>()?.Reregister(this);
        }

        public void Toggle()
        {
            SetVisible(!IsVisible);
        }

        /// <summary>
        /// Showing the console runs these steps in order: re-register the key handler, discard any
        /// loading cover, load history once, scroll to the bottom and focus the input. Outside the
        /// editor it also sets tweaks to true in the governor's custom data. Hiding only
        /// deactivates the object.
        /// </summary>
        public void SetVisible(bool visible)
        {
            IsVisible = visible;
            gameObject.SetActive(visible);
            if (IsVisible)
            {
                BumpKeyHandler();
                World.Any<LoadingCover>()?.Discard();
                ReadHistory();
                ScrollToBottom();
                ClearAndFocusInput();
                if (!FeatureFlags.InEditor)
                    ((IModel) World.Only<IGameGovernor>()).CustomData.Set("tweaks", true);
            }
        }

        //  BUFFER CONTROLS

        public void ClearBuffer()
        {
            // Resets result numbering as well, so the next commands reuse r1, r2 and overwrite
            // those globals.
            bufferText.text = "";
            _resultCounter = 1;
            ScrollToBottom();
            ClearAndFocusInput();
        }

        public void ClearAndFocusInput()
        {
            input.text = "";
            input.Select();
            input.ActivateInputField();
        }

        // COMMANDING

        public void SubmitCommand()
        {
            // The command is saved to history before the input is cleared and before it runs, so
            // commands that fail are kept too.
            string command = input.text;
            AppendToHistory(command);
            ClearAndFocusInput();
            ExecuteCommand(command);
        }

        public void ExecuteCommand(string command, string displayedString = null)
        {
            // displayedString lets a caller echo text that differs from what actually runs, as
            // PopupModel does.
            displayedString = displayedString ?? command;
            WriteToBuffer(FormatCommand(displayedString));
            try
            {
                // The globals and the counter change only after RunCommand returns; on an
                // exception nothing is registered and the counter does not advance.
                var result = _scripting.RunCommand(command);
                _scripting.RegisterGlobal("last", result);
                var target = $"r{_resultCounter++}";
                _scripting.RegisterGlobal(target, result);
                // Sets the name that the stringifiers embed in link targets, so the links for this
                // result resolve through rN.
                _formatting.SetSelfReferenceIdentifier(target);
                WriteToBuffer(_formatting.FormatObjectLong(result));
            }
            catch (Exception e)
            {
                WriteToBuffer(_formatting.FormatException(e));
            }
        }

        // BUFFER

        public void WriteToBuffer(string text)
        {
            // Rebuilds the whole text on every write; the buffer keeps growing until ClearBuffer
            // empties it.
            bufferText.text = bufferText.text + text + '\n';
            ScrollToBottom();
        }

        public void ScrollToBottom()
        {
            // The layout is rebuilt first so the content size includes the new text before the
            // view snaps to the bottom (normalized y of 0).
            LayoutRebuilder.ForceRebuildLayoutImmediate(bufferText.transform as RectTransform);
            scroll.normalizedPosition = new Vector2(0f, 0f);
        }

        private void WriteHistory()
        {
            File.WriteAllText(HistoryFile, History.JoinToString("\n"),
                System.Text.Encoding.UTF8);
        }

        private void ReadHistory()
        {
            // The file is read only while History is still empty.
            if (History.Count > 0) return; // Only read once.
            if (!File.Exists(HistoryFile)) return;
            // Splits on newlines to match how WriteHistory joins entries, and places the pointer
            // just past the last entry.
            History = File.ReadAllText(HistoryFile, System.Text.Encoding.UTF8).Split('\n').ToList();
            _historyPointer = History.Count;
        }

        public void AppendToHistory(string command)
        {
            History.Add(command);
            // Keeps at most 100 entries, so the 101st append drops the oldest; the file is
            // rewritten on every append.
            if (History.Count > HistoryLimit)
                History.RemoveAt(0);
            _historyPointer = History.Count;
            WriteHistory();
        }

        /// <summary>
        /// Index into History, where History.Count is the empty position just below the newest
        /// entry.
        /// </summary>
        private int _historyPointer = 0;

        public void MoveInHistory(int delta)
        {
            // The index is clamped to 0..Count. With 3 entries and the pointer at 3, Up shows
            // index 2, while Down stays at 3 and clears the input.
            _historyPointer += delta;
            _historyPointer = Math.Max(0, _historyPointer);
            _historyPointer = Math.Min(_historyPointer, History.Count);
            string cmd = _historyPointer < History.Count ? History[_historyPointer] : "";
            input.text = cmd;
            input.MoveTextEnd(shift: false);
        }


        // POPUPS

        public void PopupSent(object obj)
        {
            if (obj is IModel model)
                PopupModel(model);
            else if (obj is IView view)
                PopupView(view);
        }

        public void PopupModel(IModel model)
        {
            SetVisible(true);
            // Runs a two-line script that binds the model to it and echoes it, while the buffer
            // shows only a short summary; the ID is placed inside the quotes unchanged.
            var command = $"it = obj(\"{model.ID}\")\nit";
            var formattedCommand = $"<color=#777777>it = {model.ID}</color>";
            ExecuteCommand(command, formattedCommand);
            ClearAndFocusInput();
        }

        public void PopupView(IView view)
        {
            SetVisible(true);
            // A view is handed over through the global named view rather than looked up by ID.
            _scripting.RegisterGlobal("view", view);
            ExecuteCommand("view");
            ClearAndFocusInput();
        }

        static string FormatCommand(string command)
            => "<size=50%>\n</size><color=#ffaa55><i>> " + command + "</i></color>";

        public Meve.Worlds.UI.UIResult Handle(Meve.Worlds.UI.Events.UIEvent evt)
        {
            if (evt is Meve.Worlds.UI.Events.UIEKeyDown kd)
            {
                // Backquote toggles the console only when UISpecialOps is enabled, but it is
                // reported as Handled either way, even while hidden.
                if (kd.Key == KeyCode.BackQuote)
                {
                    if (World.Only<UISpecialOps>().IsEnabled)
                        Toggle();
                    return Meve.Worlds.UI.UIResult.Handled;
                }

                // HANDLING OTHER KEYS WHEN OPEN
                if (!IsVisible) return Meve.Worlds.UI.UIResult.Ignored;
                // While the console is visible, Enter submits, Escape or Ctrl+L clears, the arrows
                // walk history, function keys pass through, and every other key-down is claimed.
                if (kd.Key == KeyCode.Return || kd.Key == KeyCode.KeypadEnter)
                    SubmitCommand();
                else if (kd.Key == KeyCode.Escape || (kd.Key == KeyCode.L && kd.Modifiers.Are(KeyModifiers.Control)))
                    ClearBuffer();
                else if (kd.Key == KeyCode.UpArrow)
                {
                    MoveInHistory(-1);
                    return Meve.Worlds.UI.UIResult.Handled;
                }

                else if (kd.Key == KeyCode.DownArrow)
                {
                    MoveInHistory(1);
                    return Meve.Worlds.UI.UIResult.Handled;
                }
                else if (IgnoredKeys.Contains(kd.Key))
                {
                    return Meve.Worlds.UI.UIResult.Ignored;
                }

                return Meve.Worlds.UI.UIResult.Handled;
            }

            // Non-key-down events are only claimed while the console is visible.
            if (!IsVisible)
                return Meve.Worlds.UI.UIResult.Ignored;

            // When the console is visible, we actively capture ALL mouse and keyboard events. NOTHING ELSE SHALL HAPPEN!
            if (evt is Meve.Worlds.UI.Events.UIEKeyHeld || evt is Meve.Worlds.UI.Events.UIEKeyUp)
                return Meve.Worlds.UI.UIResult.Handled;
            if (evt is Meve.Worlds.UI.Events.UIMouseButtonEvent)
                return Meve.Worlds.UI.UIResult.Handled;
            if (evt is Meve.Worlds.UI.Events.UIEMouseScroll)
                return Meve.Worlds.UI.UIResult.Handled;

            return Meve.Worlds.UI.UIResult.Ignored;
        }

        public Slipways.Main.States.Interactions.InteractionLayer InteractionLayer =>
            Slipways.Main.States.Interactions.InteractionLayer.AlwaysAvailable;


        public delegate string Stringifier(object result, DebugFormats formats);

        public delegate string Formatter(object result);

        /// <summary>
        /// Wrapper that marks text as already formatted, so Preformatted returns it verbatim
        /// instead of formatting it again.
        /// </summary>
        public class PreformattedString
        {
            string _str;
            public PreformattedString(string str) => _str = str;
            public override string ToString() => _str;
        }
    }
}
