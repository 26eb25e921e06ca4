/*
 * Queues commands taken from the command line or appended at runtime, and runs them one after
 * another as coroutine steps. Parse and Append turn each command into a BatchOp whose action looks
 * up its implementation in KnownCommands. The shared static instance holds the queue and a
 * variable table through which one command passes data, such as the loaded save path, to a later
 * one. RunNow spawns an HVBatchExecutor, which pops ops in order and yields every value each op
 * produces. The Simple overloads give synchronous commands the same iterator shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IronPython.Modules;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Platforms;
using Slipways.Loading.Views;
using Slipways.Main.Endgame;
using Slipways.Main.Persistence;
using UnityEngine;

namespace Slipways.Main.Batches
{
    public class BatchProcessor
    {
        /// <summary>
        /// One queued command; action stays null until Finalize sets it.
        /// </summary>
        public class BatchOp
        {
            public string commandName;
            public List<string> args;
            public Func<IEnumerable<object>> action;

            /// <summary>
            /// Renders the op the way it would be typed, e.g. -load [runs/a.json].
            /// </summary>
            public override string ToString()
            {
                var wargs = args.Select(a => "[" + a + "]").JoinToString(" ");
                return $"-{commandName} {wargs}";
            }
        }

        private List<BatchOp> _queuedOps = new List<BatchOp>();
        /// <summary>
        /// Values shared between commands of this processor: CmdLoad writes savePath and
        /// CmdScreenshot reads it.
        /// </summary>
        private Dictionary<string, object> _vars = new Dictionary<string, object>();

        delegate IEnumerable<object> CommandImpl(BatchProcessor bp, List<string> args);
        delegate void SyncCommandImpl(BatchProcessor bp, List<string> args);

        /// <summary>
        /// Names that Parse recognises. A name missing here makes the finalised action throw
        /// KeyNotFoundException when it runs.
        /// </summary>
        private static readonly Dictionary<string, CommandImpl> KnownCommands =
            new Dictionary<string, CommandImpl>
            {
                ["quit"] = Simple(CmdQuit),
                ["load"] = CmdLoad,
                ["screenshot"] = CmdScreenshot,
            };

        /// <summary>
        /// The Simple overloads funnel Action and Action&lt;BatchProcessor&gt; into the
        /// SyncCommandImpl form. That form is not an iterator, so the work runs when the action is
        /// invoked, and an empty sequence is returned afterwards.
        /// </summary>
        private static CommandImpl Simple(Action a) {
            return Simple(delegate(BatchProcessor bp, List<string> args) {
                a();
            });
        }

        private static CommandImpl Simple(Action<BatchProcessor> a) {
            return Simple(delegate(BatchProcessor bp, List<string> args) {
                a(bp);
            });
        }

        private static CommandImpl Simple(SyncCommandImpl si) {
            return delegate(BatchProcessor bp, List<string> args) {
                si(bp, args);
                return Enumerable.Empty<object>();
            };
        }

        private static void CmdQuit() {
            PlatformDependent.QuitApplication();
        }

        /// <summary>
        /// Starts the load and then yields forever, so the executor running this op never returns
        /// to the queue. Later ops stay in the shared instance until another executor pops them.
        /// </summary>
        private static IEnumerable<object> CmdLoad(BatchProcessor bp, List<string> args) {
            string path = args[0];
            bp._vars["savePath"] = path;
            G.World.Only<SavingLoading>().LoadFrom(path, null);

            while (true) {
                yield return null;
            }
        }

        private static IEnumerable<object> CmdScreenshot(BatchProcessor bp, List<string> args) {
            yield return null;

            // Without a prior load the shot is written to screenshot.jpg. Otherwise ".json" in the
            // save path becomes ".jpg", so runs/a.json produces runs/a.jpg.
            string savePath = bp._vars.GetOrDefault("savePath") as string;
            var screenshotPath = savePath?.Replace(".json", ".jpg") ?? "screenshot.jpg";

            // Waits while any LoadingCover exists and remembers its view, then waits until that
            // view is destroyed before capturing.
            VLoadingCover vlc = null;
            while (G.World.Any<LoadingCover>() != null) {
                var lc = G.World.Any<LoadingCover>();
                vlc = lc.View<VLoadingCover>();
                yield return null;
            }

            while (vlc != null && vlc.ViewState != ViewState.Destroyed) {
                yield return null;
            }
            
            // On a game-end screen, waits for its view, hides the interface and lets two frames
            // pass before capturing.
            var ge = G.World.Any<GameEnd>();
            if (ge != null) {
                while (ge.View<VGameEnd>() == null) {
                    yield return null;
                }
                
                ge.View<VGameEnd>().HideInterface();

                yield return null;
                yield return null;
            }

            var tex = ScreenCapture.CaptureScreenshotAsTexture();
            // Encodes the capture as JPEG at quality 90 and writes it synchronously, overwriting
            // any existing file.
            System.IO.File.WriteAllBytes(screenshotPath, tex.EncodeToJPG(90));
        }

        public static BatchProcessor instance = new BatchProcessor();

        /// <summary>
        /// Arguments before the first known command are skipped. A dash argument that is not a
        /// known command is kept as an argument of the current op, with a surrounding pair of
        /// quotes removed. For example, -load "a.json" -screenshot -quit yields three ops.
        /// </summary>
        public void Parse(string[] commandLineArgs) {
            BatchOp current = null;
            foreach (var argx in commandLineArgs) {
                var arg = argx;
                if (arg.StartsWith("-") && KnownCommands.ContainsKey(arg.Substring(1))) {
                    if (current != null) {
                        _queuedOps.Add(Finalize(current));
                    }

                    current = new BatchOp() { commandName = arg.Substring(1), args = new List<string>() };
                    continue;
                }
                
                if (current != null) {
                    if (arg.StartsWith("\"") && arg.EndsWith("\"")) {
                        arg = arg.Substring(1, arg.Length - 2);
                    }

                    current.args.Add(arg);
                    continue;
                }
            }

            if (current != null) {
                _queuedOps.Add(Finalize(current));
            }

            if (_queuedOps.Count > 0) {
                Debug.Log("Batch commands:\n" +
                          _queuedOps.Select(o => o.ToString()).JoinToString("\n"));
            }
        }
        
        public void Append(string cmd, params string[] args) {
            _queuedOps.Add(Finalize(new BatchOp() {
                commandName = cmd, args = args.ToList(),
            }));
        }
        
        public void RunNow(string cmd, params string[] args) {
            Append(cmd, args);
            G.Services.Get<ViewSystem>().SpawnHeadless<HVBatchExecutor>();
        }

        /// <summary>
        /// The lookup happens when action is invoked, not here, so an unknown name fails only at
        /// execution.
        /// </summary>
        private BatchOp Finalize(BatchOp cmd) {
            cmd.action = () => KnownCommands[cmd.commandName](this, cmd.args);
            return cmd;
        }

        /// <summary>
        /// Returns null on an empty queue, which ends the executor loop.
        /// </summary>
        public BatchOp PopNext() {
            if (_queuedOps.Count == 0) {
                return null;
            }
            return _queuedOps.PopFirst();
        }
    }
    
    [NoPrefab]
    public class HVBatchExecutor : HeadlessView
    {
        protected override void OnMount() {
            StartCoroutine(CoExecuteBatchOps());
        }

        /// <summary>
        /// Waits one frame after mounting, then drains the queue. Each op's values become the
        /// coroutine's own yields, so an op that yields forever blocks everything after it.
        /// </summary>
        private System.Collections.IEnumerator CoExecuteBatchOps() {
            yield return null;
            
            while (true) {
                var bop = BatchProcessor.instance.PopNext();
                if (bop == null) {
                    break;
                }

                foreach (var o in bop.action()) {
                    yield return o;
                }
            }

            Discard();
        }
    }
}
