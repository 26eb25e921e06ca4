/*
 * Shows a dialog window of button choices and routes each click back to the option that made it.
 * Spawn creates the headless view and Setup stores the settings and options, then spawns an
 * HVDialogWindow from the blocks GenerateBlocks yields. Every action from those blocks arrives at
 * ApplyAction. An option that needs confirmation is placed inside a scrollable strip. Its button
 * sends a "scroll:" string that slides the strip open to show a confirmation text, a yes button
 * carrying the option itself and a no button carrying "unscroll:". A nested gamepad group covers
 * the strip while it is open. ButtonOption is both the option data and the block that builds its
 * own button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using UnityEngine;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.Localizations;
using Slipways.Main.Scripts;

namespace Slipways.Menus {
    [NoPrefab]
    public class HVOptionWindow : HeadlessView {
        /// <summary>
        /// Assigned in Setup; Dialog and BlockList dereference it, so they only work once Spawn has
        /// finished.
        /// </summary>
        private HVDialogWindow _dialog;
        /// <summary>
        /// Gamepad group for the confirmation strip opened most recently; a new one is made on each
        /// "scroll:" action.
        /// </summary>
        private PadNavGroup _nestedPadGroup;

        /// <summary>
        /// Null entries are allowed: GenerateBlocks turns them into 5-unit spacers and UnscrollAll
        /// skips them.
        /// </summary>
        public IReadOnlyList<ButtonOption> Options { get; private set; }
        public class Settings {
            public string header;
            public string comment;
            /// <summary>
            /// Passed to HVDialogWindow.Spawn as the dialog width.
            /// </summary>
            public float width = 340;
            public Vector2 screenPosition = new Vector2(.5f, .5f);
            /// <summary>
            /// If this is null, dismissible has no effect, because Setup only hooks whenDismissed
            /// when a modal is present.
            /// </summary>
            public HVModalBlocker.Settings modal = new HVModalBlocker.Settings();
            // If true, the dialog will close after the player makes any selection.
            public bool discardOnSelection;
            // If true, closing the dialog will be possible by clicking on the modal blocker.
            // In that case, it's recommended that 'modal' be specified with the TapToDismiss event enabled;
            // otherwise discarding the dialog leads to taps being possible on the buttons behind, creating something nasty.
            public bool dismissible;
            public BWindow.WindowLook windowStyle = BWindow.Big;
            /// <summary>
            /// Yielded after all option blocks, in collection order.
            /// </summary>
            public ICollection<IUIBlock> extraBlocks = new List<IUIBlock>();
            // Applies to all blocks that request text alignment. Does not affect the window header.
            public TextAnchor? alignment;
        }

        /// <summary>
        /// The same object the caller passed to Spawn; Setup writes its Dismiss handler into
        /// settings.modal.
        /// </summary>
        public Settings CurrentSettings { get; private set; }

        public HVDialogWindow Dialog => _dialog;
        public HVBlockList BlockList => _dialog.BlockList;

        public override Transform DetermineHost() {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        /// <param name="views">The view system that will manage this independently-detachable view.</param>
        /// <param name="settings">Behavior and appearance of this window.</param>
        /// <param name="options">The list of options will be generated from left to right.</param>
        public static HVOptionWindow Spawn(ViewSystem views, Settings settings, IEnumerable<ButtonOption> options) {
            // Options and _dialog stay null until Setup runs, so Setup must follow the spawn at
            // once.
            var window = views.SpawnHeadless<HVOptionWindow>(null);
            window.Setup(settings, options);
            return window;
        }

        private void Setup(Settings settings, IEnumerable<ButtonOption> options) {
            CurrentSettings = settings;
            // The options are enumerated once into a list, so GenerateBlocks and UnscrollAll see
            // the same items.
            Options = options.ToList();
            if (settings.dismissible && settings.modal != null) {
                settings.modal.whenDismissed = Dismiss;
            }
            // GenerateBlocks is a lazy iterator that reads CurrentSettings and Options, so both
            // must be assigned before this line.
            _dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), settings.width, new HVDialogWindow.Settings {
                anchor = settings.screenPosition,
                modal = settings.modal,
                limitScaling = (0.0f, 1.15f),
                handleGamepad = false
            });
            // Each action is either a ButtonOption (a plain button or a yes button) or a
            // "scroll:"/"unscroll:" string from a confirmation button.
            _dialog.ListenToActions(ApplyAction, this);
        }

        /// <summary>
        /// Discards the whole window whatever blocker event arrives; the argument is ignored.
        /// </summary>
        private bool Dismiss(HVModalBlocker.EventTypes arg) {
            Discard();
            return true;
        }

        private void ApplyAction(object obj) {
            if (obj is ButtonOption option) {
                // Closes every confirmation strip except this option's own. For an option without
                // confirmation, except is null, so every strip with a non-null reference closes.
                UnscrollAll(option.RequiresConfirmation?.Reference);
                G.Scripting.RunGuarded(option.Callback);
                // With discardOnSelection set, the window closes right after the callback has run.
                if (CurrentSettings.discardOnSelection) Discard();
            } else if (obj is string str) {
                if (str.StartsWith("scroll:")) {
                    // Closes any other open strip first, so that only one strip is open at a time.
                    UnscrollAll();
                    // Strips the prefix to get the strip reference, e.g. "scroll:quit" gives
                    // "quit".
                    var id = str.Replace("scroll:", "");
                    // Scroll it open
                    _dialog.BlockList.FindBlock<BlkScrollableUI>(id).ScrollRight();
                    // Builds the nested gamepad group over the hidden container that
                    // GenerateBlocks registered under "<id>:hidden". The default is the last child
                    // scanned; the last block GenerateBlocks puts in that container is the no
                    // button.
                    _nestedPadGroup = PadNavGroup.Setup(this, (png) => {
                        // Add all the buttons to the nested pad group
                        var hiddenContainer = _dialog.BlockList.FindBlock<BlkGenericContainer>($"{id}:hidden");
                        png.ScanItemsFrom(hiddenContainer.target, "main", false);
                        png.SetDefault(png.Children.Last());
                        // Hook the [Back] button to scroll it closed instead
                        png.Button(PadBtn.Secondary)
                            .Hint("back", HintPriority.Cancel)
                            .Do(() => {
                                ApplyAction($"unscroll:{id}");
                            });
                    });
                } else if (str.StartsWith("unscroll:")) {
                    var id = str.Replace("unscroll:", "");
                    // Scroll it closed
                    _dialog.BlockList.FindBlock<BlkScrollableUI>(id).ScrollLeft();
                    // Discards the nested group made by the last "scroll:" action, if one exists.
                    _nestedPadGroup?.Discard();
                }
            }
        }

        private void UnscrollAll(string except = null) {
            foreach (var option in Options) {
                // option?. skips the null spacer entries.
                var confirm = option?.RequiresConfirmation;
                if (confirm == null) continue;
                var id = confirm.Reference;
                if (id == except) continue;
                _dialog.BlockList.FindBlock<BlkScrollableUI>(id).ScrollLeft();
            }
        }

        /// <summary>
        /// Yields the blocks in this order: the window header, then the optional comment and a gap,
        /// then the blocks for each option, then the extra blocks.
        /// </summary>
        private IEnumerable<IUIBlock> GenerateBlocks() {
            yield return new BWindow(CurrentSettings.header,
                "variant", CurrentSettings.windowStyle,
                "spacing", 4f,
                "alignment", CurrentSettings.alignment
            );

            // A null comment adds neither text nor the 10-unit gap after it.
            if (CurrentSettings.comment != null) {
                yield return Block.Text(CurrentSettings.comment,
                    null, null, TextStyle.Light);
                yield return Block.Space(10);
            }

            foreach (var option in Options) {
                if (option == null) { yield return Block.Space(5); continue; }
                var confirm = option.RequiresConfirmation;
                if (confirm != null) {
                    // Confirmation layout: a scroller ScrollerWidth wide holds the option button
                    // and the hidden row. Its height is HeightScale times 50, or null when
                    // HeightScale is unset.
                    yield return new BScrollableUI(
                        "width", confirm.ScrollerWidth,
                        "height", option?.HeightScale * 50,
                        "reference", confirm.Reference
                    );
                    yield return option;
                    // The hidden row is flagged skipPadScans. ApplyAction scans it separately into
                    // the nested pad group through the ":hidden" reference.
                    yield return new BGenericContainer("prefab", "BlkContainerHorizontal", "skipPadScans", true, "reference", $"{confirm.Reference}:hidden");
                    // The text box takes ScrollerWidth minus 72 units; e.g. with 300 it is 228
                    // wide, which leaves 72 for the two 36-unit icon buttons.
                    yield return new BTextBox(confirm.ConfirmationText, "style", TextStyle.Light, "width", confirm.ScrollerWidth - 72, 
                        "align", TextAlignmentOptions.MidlineLeft,
                        "padding", new Vector4(0, 0, 0, 11));
                    // The yes button carries the option itself, so ApplyAction runs its callback;
                    // the no button sends the unscroll command.
                    yield return IconButton("icon_yes_color", option);
                    yield return IconButton("icon_no_color", $"unscroll:{confirm.Reference}");
                    // The first End closes the hidden row and the second closes the scroller.
                    yield return Block.End();
                    yield return Block.End();
                } else {
                    yield return option;
                }
            }

            foreach (var blk in CurrentSettings.extraBlocks) {
                yield return blk;
            }
        }

        /// <summary>
        /// Icon button 36x36 units, with its icon limited to 28x30.
        /// </summary>
        private IUIBlock IconButton(string icon, object action) => new BGenericButton {
            Icon = icon, Action = action,
            Prefab = "BlkHVIconButton",
            Size = new Vector2(36, 36),
            MaxIconSize = new Vector2(28, 30),
        };
    }

    /// <summary>
    /// Option data that also acts as a UI block: AddTo spawns and configures the button that
    /// represents it in a block list.
    /// </summary>
    public class ButtonOption : IUIBlock {
        public string Label { get; set; }
        public string Comment { get; set; }
        public string Tooltip { get; set; }
        public bool Enabled { get; set; } = true;
        public Action Callback { get; set; }
        public string Prefab { get; set; }
        public bool AnimButton { get; set; }
        /// <summary>
        /// Multiplies the button height and the label size; null is treated as 1.
        /// </summary>
        public float? HeightScale { get; set; }
        public string Icon { get; set; }
        public bool NaturalSize { get; set; }

        public (SoundCue, SoundCue)? Sounds { get; set; }

        /// <summary>
        /// When set, the square button does not act at once but sends "scroll:&lt;Reference&gt;" to
        /// open a confirmation strip.
        /// </summary>
        public ConfirmationInfo RequiresConfirmation { get; set; }
        public class ConfirmationInfo {
            public string Reference { get; set; }
            public LocalizedString ConfirmationText { get; set; }
            /// <summary>
            /// Width of the confirmation scroller; the square button also takes this as its fixed
            /// width.
            /// </summary>
            public float ScrollerWidth { get; set; }
        }

        public void AddTo(HVBlockList list) {
            // Two paths: an animated button, or a square button. Only the square path respects
            // RequiresConfirmation.
            if(AnimButton) {
                var btn = list.ViewSystem.SpawnHeadless<BlkHVAnimButton>(null, Prefab ?? "BlkHVSquareButton");

                var scale = HeightScale ?? 1;
                var hasAnnotation = !string.IsNullOrEmpty(Comment);
                // Worked example: with a comment and HeightScale 1.5 the height is 62 × 1.5 = 93;
                // without a comment it is 50 × 1.5 = 75.
                var height = (hasAnnotation ? 62 : 50) * scale;
                // NaturalSize skips the fixed height and makes the button non-flexible in both
                // directions.
                if(!NaturalSize) {
                    btn.SetSize(null, height);
                    btn.SetFlexibleSize(1, null);
                }
                else {
                    btn.SetFlexibleSize(0, 0);
                }

                var label = Label;
                if (scale != 1) label = label.WithSize(scale);
                btn.SetText("MainText", label);
                btn.SetText("RightAnnotation", Comment);
                btn.SetEnabled(Enabled);

                if(Icon != null)
                    btn.SetImage("MainImage", G.IconResolver.Resolve(Icon));

                // The animated button always acts with the option itself, even when
                // RequiresConfirmation is set.
                btn.SetAction(list, this);
                btn.SetCursor(MouseCursor.PointyHand);
    
                if (Sounds != null) btn.SetSounds(Sounds.Value.Item1, Sounds.Value.Item2);

                list.Add(this, btn);
            } else {
                var btn = list.ViewSystem.SpawnHeadless<BlkHVSquareButton>(null, Prefab ?? "BlkHVSquareButton");

                var scale = HeightScale ?? 1;
                var hasAnnotation = !string.IsNullOrEmpty(Comment);
                var height = (hasAnnotation ? 62 : 50) * scale;
                btn.SetSize(null, height);
                // -1 marks "no confirmation": the button then stretches. Otherwise it takes the
                // fixed ScrollerWidth so it fills the scroller.
                var width = RequiresConfirmation?.ScrollerWidth ?? -1;
                if (width < 0) btn.SetFlexibleSize(1, null);
                else btn.SetSize(width, null);

                var label = Label;
                if (scale != 1) label = label.WithSize(scale);
                btn.SetText("MainText", label);
                btn.SetText("RightAnnotation", Comment);
                btn.SetEnabled(Enabled);

                if (RequiresConfirmation == null) btn.SetAction(list, this);
                else btn.SetAction(list, $"scroll:{RequiresConfirmation.Reference}");
                btn.SetCursor(MouseCursor.PointyHand);
    
                if (Sounds != null) btn.SetSounds(Sounds.Value.Item1, Sounds.Value.Item2);

                list.Add(this, btn);
            }
        }

        /// <summary>
        /// Builds an option by filling its properties from a script dictionary through
        /// ScriptHelpers.
        /// </summary>
        public static ButtonOption From(System.Collections.Generic.IDictionary<object, object> dict) {
            return ScriptHelpers.FillFieldsFromPythonDict(new ButtonOption(), dict);
        }
    }
}
