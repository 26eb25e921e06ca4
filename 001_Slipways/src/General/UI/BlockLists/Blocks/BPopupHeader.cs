/*
 * Sets up a popup header block for block lists. BPopupExternalHeader.AddTo spawns a
 * BlkPopupExternalHeader from the prefab named in its options, passes its text through SetText,
 * and applies padding and spacing to the header's layout group before adding it to the list.
 */
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.General.UI.LayoutExtensions;
using TMPro;
using UnityEngine;

namespace Slipways.General.UI.BlockLists.Blocks
{

    public class BlkPopupExternalHeader : MonoBehaviour
    {
        public TMP_Text text;
        public ExtendedHOrVLayoutGroup layoutGroup;

        public void SetText(string contents)
        {
            // Template processing runs before uppercasing, so any text the template inserts is
            // uppercased too.
            contents = G.Templating.ProcessString(contents, null);
            contents = RichText.Uppercase(contents);
            text.text = contents;
        }
    }

    public class BPopupExternalHeader : IUIBlock
    {
        private string _text;
        private BlockOptions _options;

        public BPopupExternalHeader(string text, params object[] options)
        {
            _text = text;
            _options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            // The prefab name comes only from the "prefab" option; unlike BRowDivider, this block
            // gives no default name of its own.
            var blk = Block.SpawnUI<BlkPopupExternalHeader>(_options.Get<string>("prefab"));
            blk.SetText(_text);

            _options.ApplyPadding(blk.layoutGroup);
            _options.ApplySpacing(blk.layoutGroup);

            list.Add(this, blk);
        }
    }
}
