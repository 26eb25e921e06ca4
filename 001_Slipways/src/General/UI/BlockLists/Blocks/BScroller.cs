/*
 * Adds a vertical scroller block to a block list, applies layout and content options, and drills
 * the list down into the scroller's content transform.
 */
using Meve.Extensions;
using Meve.Utilities;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using Slipways.General.Canvases;
using Slipways.General.UI.LayoutExtensions;
using Meve.Worlds.Views;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BScroller : IUIBlock
    {
        private float _height;

        private BlockOptions Options { get; set; }
        public BScroller(float height, params object[] options)
        {
            Options = new BlockOptions(options);

            _height = height;
        }

        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkScroller>();

            // A positive height fixes the preferred height and turns off flex. Zero or a negative
            // height becomes a flex weight instead. For example, -2 gives flexibleHeight 2 and
            // preferredHeight -1, which Unity layout treats as unset.
            if (_height > 0)
            {
                blk.layout.preferredHeight = _height;
                blk.layout.flexibleHeight = 0f;
            }
            else
            {
                blk.layout.flexibleHeight = -_height;
                blk.layout.preferredHeight = -1;
            }

            Options.ApplyPadding(blk.contentGroup);
            Options.ApplySpacing(blk.contentGroup);
            // The callback ignores the bool it receives. Setting "centered" at all switches the
            // content to middle-center alignment.
            Options.IfSet<bool>("centered", (c) => blk.contentGroup.childAlignment = TextAnchor.MiddleCenter);
            Options.IfSet<object>("reference", r => blk.ReferenceId = r);
            list.Add(this, blk);
            list.DrillDown(blk.content);
        }

    }
    
}
