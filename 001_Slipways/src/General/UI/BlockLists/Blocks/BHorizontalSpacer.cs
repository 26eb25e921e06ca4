/*
 * Adds a spacer whose layout element takes the stored preferred and flexible widths. The
 * constructor is private, so FullWidth is the only way to create one, and it sets preferred to -1
 * (unset in Unity's LayoutElement) and flexible to 1.
 */
using Meve.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHorizontalSpacer : MonoBehaviour
    {
        public LayoutElement layoutElement;
    }

    public class BHorizontalSpacer : IUIBlock
    {
        private float _preferred;
        private float _flexible = -1;

        private BHorizontalSpacer()
        {
        }

        public static BHorizontalSpacer FullWidth() => new() { _preferred = -1, _flexible = 1 };

        public void AddTo(HVBlockList list)
        {
            var blk = Block.SpawnUI<BlkHorizontalSpacer>();
            blk.layoutElement.preferredWidth = _preferred;
            blk.layoutElement.flexibleWidth = _flexible;
            list.Add(this, blk);
        }
    }
}
