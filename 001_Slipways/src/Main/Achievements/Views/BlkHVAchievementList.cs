/*
 * Headless view that lays out every achievement as a grid of cells, grouped into sections by Kind.
 * ShowFilteredWith discards any previous inner list and builds a fresh one from the block
 * sequence. It then forces a layout pass before evening out cell heights, because TidyRows reads
 * preferred heights that the pass computes. GenerateBlocks opens a label and a new row at each
 * change of Kind, and starts another row every three cells within a kind.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.RunResults.RunViewing.Filtering;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Achievements.Views
{
    [UsesPrefab("Achievements/BlkHVAchievementList")]
    public class BlkHVAchievementList : HeadlessView, IFindableComponent
    {
        public RectTransform contentHost = null!;

        private HVBlockList _innerList = null!;

        public object ReferenceId => "achievementList";

        public void ShowFilteredWith(AchievementFilter af)
        {
            var achievementList = World.Only<AchievementList>();
            // The null-conditional covers the first call, when no inner list exists yet.
            _innerList?.Discard();
            _innerList = HVBlockList.Spawn(this, contentHost, GenerateBlocks(achievementList.Achievements, af));
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentHost);
            TidyRows(_innerList.Contents);
        }

        private IEnumerable<IUIBlock> GenerateBlocks(IEnumerable<Achievement> achievements,
            AchievementFilter filter)
        {
            var index = 0;
            var achList = achievements.ToList();
            Latch<string> lastKind = "";
            foreach (var a in achList)
            {
                // A new kind closes any open row, adds a label and a new row, and resets index, so
                // rows of three count from the start of each kind. Example: kinds A×5 then B×2
                // give rows A[3], A[2], B[2].
                if (lastKind.WasNot(a.Kind))
                {
                    if (index != 0) yield return Block.End();
                    yield return new BSplitLabel("");
                    yield return new BHorizontal(new object[]
                    {
                        "padding", Vector4.one * 4,
                        "spacing", 2f,
                        "alignment", TextAnchor.UpperCenter
                    });
                    index = 0;
                }
                else if (index % 3 == 0)
                {
                    if (index != 0) yield return Block.End();
                    yield return new BHorizontal(new object[]
                    {
                        "padding", Vector4.one * 4,
                        "spacing", 2f,
                        "alignment", TextAnchor.UpperCenter
                    });
                }

                yield return new BAchievementCell(a, filter);
                index++;
            }

            // Closes the row the loop left open.
            yield return Block.End();
        }

        /// <summary>
        /// Each row's cells get the tallest cell's preferred height, so cells of 80, 95 and 90 all
        /// become 95. Every cell is expected to carry a LayoutElement.
        /// </summary>
        private void TidyRows(RectTransform container)
        {
            foreach (RectTransform row in container)
            {
                var minHeight = 0f;
                foreach (RectTransform cell in row)
                {
                    minHeight = Mathf.Max(LayoutUtility.GetPreferredHeight(cell), minHeight);
                }

                foreach (RectTransform cell in row)
                {
                    cell.GetComponent<LayoutElement>().preferredHeight = minHeight;
                }
            }
        }
    }
}
