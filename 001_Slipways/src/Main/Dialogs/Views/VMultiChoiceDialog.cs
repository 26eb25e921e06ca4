/*
 * View for ModalDialog choice dialogs, hosted on the dialogs canvas layer. OnMount builds a window
 * with an optional conversation panel, a header, optional text, one row per choice and an empty
 * holder for the bottom buttons. It then resets the selection and rebuilds the buttons on every
 * model change. A click on a choice toggles it in the shared selection list and may make the
 * choice's race speak. Bottom buttons or a dismissal complete the interaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.NewViews;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.Main.Dialogs.Views
{
    [NoPrefab]
    public class VMultiChoiceDialog : View<ModalDialog>, IModalDialogView
    {
        private DialogDefinition Dialog { get; set; }
        
        private HVDialogWindow DialogWindow { get; set; }
        
        /// <summary>
        /// Null unless the definition has ShowConversation; React checks it before making a race
        /// speak.
        /// </summary>
        private BlkHVConversation Conversation { get; set; }
        
        /// <summary>
        /// The bottom buttons are kept in their own list so UpdateButtons can discard and respawn
        /// them inside the buttonHolder container without rebuilding the window.
        /// </summary>
        private HVBlockList _buttonBlockList;
        /// <summary>
        /// The current gamepad navigation group, replaced whenever RefreshGamepad runs.
        /// </summary>
        private PadNavGroup _png;

        Transform IModalDialogView.Window => DialogWindow.transform;

        public override Transform DetermineHost()
        {
            var canvases = Services.Get<CanvasService>();
            return canvases.Layer(CanvasLayer.Dialogs);
        }

        protected override void OnMount()
        {
            Dialog = Target.Dialog;
            
            // The window's own gamepad handling is off because RefreshGamepad builds a separate
            // group, which must be redone each time the buttons are rebuilt.
            DialogWindow = HVDialogWindow.Spawn(
                owner: this,
                blocks: GenerateBlocks(),
                width: Dialog.Width,
                new()
                {
                    positioning = Dialog.Positioning,
                    modal = new()
                    {
                        interactionLayer = InteractionLayer.Dialogs,
                        whenDismissed = ReactToDismissal
                    },
                    handleGamepad = false
                });
            DialogWindow.ListenToActions(React, this);
            
            // Gather important blocks
            if (Dialog.ShowConversation)
            {
                Conversation = DialogWindow.BlockList.FindBlock<BlkHVConversation>("conversation");
            }
            
            // Initialize buttons
            Target.SetSelectionState(new List<object>());
            // The empty list set just above is required, because React casts SelectionState to
            // List<object>. WhenSelectionChanges, if present, sees that empty selection before any
            // button exists.
            UpdateButtons();
            // Each model change, such as the TriggerChange after a selection callback, rebuilds
            // the bottom buttons so their enabled states follow the definition.
            Target.ListenTo(Model.Events.AfterChanged, UpdateButtons, this);
            
            // Open dialog
            if (Dialog.WhenOpened is not null)
            {
                // The opening callback is scheduled through Delayed.After(0) rather than called
                // inside OnMount. RunGuarded wraps it, and a returned line is spoken.
                Delayed.After(0, () =>
                {
                    var intro = G.Scripting.RunGuarded(() => Dialog.WhenOpened(Dialog));
                    if (intro is not null) Say(intro);
                });
            }
            
            // Gamepad support
            RefreshGamepad();
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            string title = Dialog.Header ?? "";
            var text = Dialog.Text;
            
            if (Dialog.ShowConversation)
            {
                yield return CreateConversationBlock();
            }
            
            yield return new BWindow(title, "variant", BWindow.Big, "padding", new Vector4(4, 14, 16, 14));
            if (text is not null)
            {
                yield return Block.Space(0);
                yield return new BEventDescription("bg", Color.white);
                yield return Block.Text(text, 10, style: TextStyle.DialogText);
                yield return Block.End();
                yield return Block.Space(0);
            }
            // The same offset pads both sides given in the padding, which narrows the choice
            // column to ButtonWidth. With Width 640 and ButtonWidth 300, the offset is (640 - 16 -
            // 300) * 0.5 = 162. Without ButtonWidth it is 0.
            float offset = Dialog.ButtonWidth.HasValue
                ? (Dialog.Width - 16 - Dialog.ButtonWidth.Value) * .5f
                : 0;
            yield return new BGenericContainer("padding", new Vector4(0, offset, 0, offset), "spacing", 2f);
            int index = 0;
            foreach (var ch in Dialog.Choices)
            {
                yield return new BHorizontal("padding", Vector4.zero, "spacing", 0);
                yield return new BMultiChoiceButton(ch);
                if (ch.Additional is { } ab)
                {
                    // The side button's action encodes the choice's index as "additional:<index>",
                    // which React parses back. The index counts every choice, with or without a
                    // side button.
                    yield return new BGenericButton
                    {
                        Prefab = "BlkHVSquareButton",
                        Size = new Vector2(42, 62),
                        FlexibleHeight = 1,
                        Icon = ab.Icon,
                        Enabled = ab.Enabled,
                        Tooltip = () => Tooltip.With(ab.Tooltip, dir: Tooltip.Direction.Up, offset: Vector2.down * 5, style: TextStyle.TooltipLight),
                        MaxIconSize = new Vector2(28, 34),
                        Action = $"additional:{index}"
                    };
                }
                yield return Block.End();
                index++;
            }
            yield return Block.End();
            yield return Block.Space(5);
            // Left empty here. UpdateButtons finds it by the "buttonHolder" reference and spawns
            // the bottom buttons into it.
            yield return new BGenericContainer("padding", Vector4.zero, "spacing", 0, "reference", "buttonHolder");
        }

        private IEnumerable<IUIBlock> RegenerateButtonBlocks()
        {
            // Initialize button blocks
            var buttonPanel = new BButtonPanel();
            foreach (var btn in Dialog.Buttons)
            {
                // The "btn_" prefix lets React tell bottom buttons apart from "additional:"
                // actions and from choice objects.
                buttonPanel.Button("btn_" + btn.Id, -25, btn.Text, null, null, null, btn.Enabled);
            }
            foreach (var blk in buttonPanel.ButtonHeight(0.8f).WrapForWindowBottom())
            {
                yield return blk;
            }
        }

        private IUIBlock CreateConversationBlock()
        {
            return new BConversation
            {
                speakersPresent = UsedRaces()
            };
        }
        
        private void UpdateButtons()
        {
            // The old list is removed without animation before the new one goes into the same
            // holder, so only one button list exists at a time.
            _buttonBlockList?.Discard(animated: false);
            
            var holder = DialogWindow.BlockList.FindBlock<BlkGenericContainer>("buttonHolder").target;
            
            _buttonBlockList = HVBlockList.Spawn(this, holder, RegenerateButtonBlocks());
            _buttonBlockList.ListenToActivations(React, this);
            
            RefreshGamepad();
        }

        private void React(object action)
        {
            if (action is string s)
            {
                if (s.StartsWith("btn_"))
                {
                    // Strips the four-character prefix: "btn_accept" completes with "accept".
                    var msg = s.Substring(4);
                    Target.CompleteInteraction(msg);
                }
                else if (s.StartsWith("additional:"))
                {
                    // "additional:2" gives index 2, the third choice. Its callback runs guarded
                    // and does not complete the dialog.
                    int index = int.Parse(s.Replace("additional:", ""));
                    var ch = Dialog.Choices[index];
                    G.Scripting.RunGuarded(ch.Additional.Callback);
                }
            }
            else
            {
                // Any other action is a choice's PythonObject sent by BMultiChoiceButton. First
                // throws if no choice matches.
                var clickedChoice = action;
                var choice = Dialog.Choices.First(c => c.PythonObject == clickedChoice);
                var selection = (List<object>) Target.SelectionState;
                
                if (selection.Contains(clickedChoice))
                {
                    selection.Remove(clickedChoice);
                }
                else
                {
                    selection.Add(clickedChoice);
                }

                // In exclusive mode every other entry is dropped. The selection ends with just the
                // clicked choice, or with nothing if that click deselected it.
                if (Dialog.MutuallyExclusive)
                {
                    selection.RemoveAll(choice => choice != clickedChoice);
                }

                // The same list is changed in place and then passed back, so WhenSelectionChanges
                // runs and the buttons are rebuilt.
                Target.SetSelectionState(selection);

                bool selected = selection.Contains(clickedChoice);
                foreach (var ch in Dialog.Choices)
                {
                    var obj = ch.PythonObject;
                    var btn = DialogWindow.BlockList.FindBlock<BlkHVBaseButton>(obj);
                    btn.SetDepressed(selection.Contains(obj));
                }
                
                if (Conversation != null)
                {
                    string line = selected ? choice.SelectedDialog : choice.DeselectedDialog;
                    var race = RaceForChoice(choice);
                    if (line is not null && race is not null)
                    {
                        Say(new SpokenLine(race, line));
                    }
                }
            }
        }

        private void Say(SpokenLine line)
        {
            Conversation.Speak(line.Race, line.Contents);
        }

        private bool ReactToDismissal(HVModalBlocker.EventTypes a = HVModalBlocker.EventTypes.None)
        {
            // Always returns false, even after completing; completion discards the model instead.
            if (DismissalAllowed())
            {
                string action = Target.Dialog.DismissAction;
                Target.CompleteInteraction(action);
            }

            return false;
        }

        private bool DismissalAllowed()
        {
            // Dismissal needs a DismissAction. A button with that id must be enabled, while an id
            // matching no button is still allowed.
            string action = Target.Dialog.DismissAction;
            if (action == null) return false;
            var dialogButton = Target.Dialog.Buttons.FirstOrDefault(btn => btn.Id == action);
            if (dialogButton is {Enabled: false}) return false;
            return true;
        }

        private Race RaceForChoice(DialogChoice choice)
        {
            // A choice's icon serves as a race key: only icons found in Race.All yield a race,
            // others give null.
            if (choice.Icon == null) return null;
            Race.All.TryGetValue(choice.Icon, out var race);
            return race;
        }

        private List<Race> UsedRaces()
        {
            return Dialog.Choices
                .Select(RaceForChoice)
                .Where(r => r is not null)
                .Distinct()
                .ToList();
        }

        private void RefreshGamepad()
        {
            // The previously selected item is captured before the old group is discarded and
            // becomes the new group's default.
            var previouslySelected = _png?.Selected;
            _png?.Discard();
            _png = PadNavGroup.Setup(this, png =>
            {
                png.ScanItemsFrom(DialogWindow.BlockList, "main", false);
                png.SetDefault(previouslySelected);
                // The "close" hint shows only when dismissal is allowed, but button 1 always calls
                // ReactToDismissal, which does nothing otherwise.
                png.Button(1)
                    .Hint(DismissalAllowed() ? "close" : null, priority: HintPriority.Cancel)
                    .Do(() => ReactToDismissal(HVModalBlocker.EventTypes.Escape));
            });
        }
    }
}
