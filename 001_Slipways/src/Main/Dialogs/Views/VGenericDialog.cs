/*
 * View for GenericDialog, hosted on the messages canvas layer. On mount it builds a window from
 * the definition: a big header, blocks for each content entry, a spacer, then a bottom button
 * panel. A clicked button id goes to CompleteInteraction. A dismissal from the modal blocker or
 * from gamepad button 1 only closes the dialog when the definition is Dismissible, and then passes
 * null as the choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Scripts;
using Slipways.Main.States.Interactions;
using UnityEngine;
using static Slipways.General.UI.BlockLists.Blocks.BButtonPanel;

namespace Slipways.Main.Dialogs.Views
{
    [NoPrefab]
    public class VGenericDialog : View<GenericDialog>, IModalDialogView
    {
        private GenericDialog.GenericDialogDefinition Dialog { get; set; }
        
        private HVDialogWindow DialogWindow { get; set; }

        Transform IModalDialogView.Window => DialogWindow.transform;

        public override Transform DetermineHost()
        {
            var canvases = Services.Get<CanvasService>();
            return canvases.Layer(CanvasLayer.Messages);
        }

        protected override void OnMount()
        {
            // Dialog is cached before the window is spawned, because GenerateBlocks, DefineButton,
            // ReactToDismissal and AdditionalGamepadSetup all read it. The modal uses the
            // AlwaysAvailable layer, while GenericDialog's game-state override disables all
            // actions and enables no layer.
            Dialog = Target.Definition;
            
            DialogWindow = HVDialogWindow.Spawn(
                owner: this,
                blocks: GenerateBlocks(),
                width: Dialog.Width,
                new()
                {
                    modal = new()
                    {
                        interactionLayer = InteractionLayer.AlwaysAvailable,
                        whenDismissed = ReactToDismissal
                    },
                    additionalPadSetup = AdditionalGamepadSetup
                });
            DialogWindow.ListenToActions(React, this);
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            string title = Dialog.Header;
            yield return new BWindow(title, "variant", BWindow.Big, "padding", new Vector4(4, 14, 16, 14));
            foreach (var blk in Dialog.Contents)
            {
                foreach (var created in TurnIntoBlocks(blk))
                {
                    yield return created;
                }
            }
            yield return Block.Space(5);
            // Initialize button blocks
            var buttonPanel = new BButtonPanel();
            foreach (var btn in Dialog.Buttons)
            {
                DefineButton(buttonPanel, btn);
            }
            // The button panel yields its own blocks, at 0.8 button height and wrapped for the
            // window bottom, after all content blocks.
            foreach (var blk in buttonPanel.ButtonHeight(0.8f).WrapForWindowBottom())
            {
                yield return blk;
            }
        }

        private IEnumerable<IUIBlock> TurnIntoBlocks(IDictionary<object, object> blk)
        {
            // Each content entry is read by its "type" key, and an unknown value throws
            // ArgumentException. The three text types share one layout: a description box with a
            // background colour, a text block, and End closing the box. They differ only in colour
            // and text style.
            var type = blk["type"].ToString();
            switch (type)
            {
                case "space":
                    yield return Block.Space(AsFloat(blk["space"], "space"));
                    break;
                case "description":
                    yield return new BEventDescription(new object[] {"bg", Color.clear});
                    yield return Block.Text(blk["text"].ToString(), style: TextStyle.Light);
                    yield return Block.End();
                    break;
                case "goal":
                    yield return new BEventDescription(new object[] {"bg", Color.red});
                    yield return Block.Text(blk["text"].ToString(), style: TextStyle.BriefingGoal);
                    yield return Block.End();
                    break;
                case "scoring":
                    yield return new BEventDescription(new object[] {"bg", Color.green});
                    yield return Block.Text(blk["text"].ToString(), style: TextStyle.BriefingScoring);
                    yield return Block.End();
                    break;
                default:
                    throw new ArgumentException($"Unknown dialog block type requested: {type}.");
            }
        }

        private float AsFloat(object obj, string label)
        {
            // Script numbers may arrive as double, float or int, and each is narrowed to float; a
            // double 12.5 becomes 12.5f. Anything else, such as a numeric string, throws.
            if (obj is double d) return (float)d;
            if (obj is float f) return f;
            if (obj is int i) return (float)i;
            throw new ArgumentException($"Expected a number for '{label}'.");
        }

        private void DefineButton(BButtonPanel panel, IDictionary<object, object> btn)
        {
            // Every button is 200 wide. Its "id" value is the string React later receives when the
            // button is clicked.
            panel.Button(
                btn["id"].ToString(),
                200,
                btn["label"].ToString());
        }

        private void React(object action)
        {
            // Non-string actions are ignored, so only button ids end the dialog here.
            if (action is string choice)
            {
                Target.CompleteInteraction(choice);
            }
        }

        private bool ReactToDismissal(HVModalBlocker.EventTypes a)
        {
            if (Dialog.Dismissible)
            {
                // Returns true after completing with null; a non-dismissible dialog returns false
                // and stays open.
                Target.CompleteInteraction(null);
                return true;
            }
            return false;
        }
        
        private void AdditionalGamepadSetup(PadNavGroup png)
        {
            if (Dialog.Dismissible)
            {
                // Button 1 is bound only for dismissible dialogs and takes the same path as an
                // Escape from the modal blocker.
                png.Button(1).Do(() => ReactToDismissal(HVModalBlocker.EventTypes.Escape));
            }
        }
    }
}
