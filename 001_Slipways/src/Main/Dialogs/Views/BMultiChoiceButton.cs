/*
 * Renders one DialogChoice as a button in a block list. The button shows a label with optional
 * sub-text, its enabled state with a padlock when disabled, and an optional icon and tooltip. A
 * click sends the choice's PythonObject as the action, which VMultiChoiceDialog matches back to
 * the choice.
 */
using Slipways.General;
using Slipways.General.Cursors;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using static Slipways.General.UI.TextStyle;
using Slipways.General.UI.Tooltips;
using UnityEngine;

namespace Slipways.Main.Dialogs.Views
{
    public class BMultiChoiceButton : IUIBlock
    {
        private DialogChoice Choice { get; set; }

        public BMultiChoiceButton(DialogChoice choice)
        {
            Choice = choice;
        }

        public void AddTo(HVBlockList list)
        {
            var btn = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(parent: null, "BlkHVMultiChoiceButton");
            string displayName = Choice.Text ?? "";
            // The sub-text goes below the main text after a blank gap drawn at 40% size, styled by
            // ChoiceButtonSubtext.
            if (Choice.SubText is not null) displayName += "<size=40%>\n\n</size>" + ChoiceButtonSubtext.Apply(Choice.SubText);
            btn.SetText("MainText", displayName);
            btn.SetEnabled(Choice.Enabled);
            btn.SetVisibility("Padlock", !Choice.Enabled);
            if (Choice.Icon is not null)
            {
                var img = G.IconResolver.Resolve(Choice.Icon);
                btn.SetImage("Icon", img, size: Vector2.one * 42);
            }
            else
            {
                btn.Hide("Icon");
            }
            // The payload is the script object itself, not a string, which lets the dialog view
            // tell choice clicks apart from string button ids.
            btn.SetAction(list, Choice.PythonObject);
            if (Choice.Tooltip is not null)
            {
                btn.SetTooltip(() => Tooltip.With(TooltipResolving.ResolveContents(Choice.Tooltip), dir: Tooltip.Direction.UpWithRightsAligned, style: TooltipText) with { maxWidth = 400 });
            }
            btn.SetCursor(MouseCursor.PointyHand);
            list.Add(this, btn);
        }
    }
}
