/*
 * A text block that copies its text to the system clipboard on a plain left click. BCopyableText
 * runs the text through templating once, when the block is added, and puts the result into a TMP
 * input field on a headless view.
 */
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Cursors;
using TMPro;
using UnityEngine;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHVCopyableText : HeadlessView, IHoverableView, IUIAware, ICursorOnHover
    {
        public TMP_InputField textInput;
        
        public UIResult Handle(UIEvent evt)
        {
            // A plain left press copies the text and returns Ignored, leaving the event to other
            // handling. Every other event gets NotHandledPreventFurther.
            if (evt is UIEMouseDown { IsLeft: true } mouseDown && mouseDown.WithoutModifiers)
            {
                GUIUtility.systemCopyBuffer = textInput.text;
                return UIResult.Ignored;
            }

            return UIResult.NotHandledPreventFurther;
        }

        public MouseCursor Cursor => MouseCursor.PointyHand;
    }
    
    public class BCopyableText : IUIBlock
    {
        private string _text;
        private BlockOptions _options;

        public BCopyableText(string text, params object[] options)
        {
            _text = text;
            _options = new BlockOptions(options);
        }
        
        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkHVCopyableText>();
            blk.textInput.text = G.Templating.ProcessString(_text);

            list.Add(this, blk);
        }
    }
}
