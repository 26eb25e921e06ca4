/*
 * Draws a rectangle spanning the currently inventable tech levels and scrolls the list to its
 * centre. Setup collects the sibling level blocks and moves this view to sibling index 0. It then
 * forces a layout rebuild so the block positions are current, and positions the rectangle once.
 * UpdatePosition can run again later, but it only knows the blocks collected during Setup.
 */
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Technologies.Views
{
    [UsesPrefab("UI/BlkHVTechRangeHighlight")]
    public class BlkHVTechRangeHighlight : HeadlessView
    {
        public RectTransform mainTransform;

        private List<RectTransform> _levelBlocks = new List<RectTransform>();
        private HVBlockList _list;

        public void Setup(HVBlockList list)
        {
            _list = list;
            foreach (Transform child in mainTransform.parent)
            {
                // Level blocks are found by their clone name. UpdatePosition indexes this list by
                // level number, so the child order must follow level order.
                if (child.gameObject.name.Contains("BlkTechLevel(Clone)"))
                {
                    _levelBlocks.Add((RectTransform) child);
                }
            }
            transform.SetSiblingIndex(0);
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform) mainTransform.parent);
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            var tech = World.Only<TechSystem>();
            var range = tech.InventableRange;
            // Missing ends default to 0 and 1000, then are clamped into the list. For example, a
            // range of 1 to null with 4 blocks gives indices 1 to 3. With no level blocks, highest
            // is -1 and the indexing throws.
            var lowest = System.Math.Max(range.LowEnd ?? 0, 0);
            var highest = System.Math.Min(_levelBlocks.Count - 1, range.HighEnd ?? 1000);
            var low = _levelBlocks[lowest];
            var high = _levelBlocks[highest];
            var lowPos = low.anchoredPosition;
            // highPos adds the high block's width and subtracts its height. The rectangle's
            // height, lowPos.y - highPos.y, therefore reaches through the whole high block. The
            // width is fixed at 350.
            var highPos = high.anchoredPosition + new Vector2(high.sizeDelta.x, -high.sizeDelta.y);
            mainTransform.anchoredPosition = lowPos;
            mainTransform.sizeDelta = new Vector2(350, lowPos.y - highPos.y);
            // Scrolls to the vertical midpoint between the low block's position and the high
            // block's far edge.
            var destination = (lowPos.y + highPos.y) * 0.5f;
            StartCoroutine(CoScrollTo(destination));
        }

        private IEnumerator CoScrollTo(float pos)
        {
            yield return null; // for the positions and size deltas to update from the UpdatePosition above
            _list.TriggerAction(new BTechRangeHighlight.ScrollTo { yPosition = pos });
        }
    }
}
