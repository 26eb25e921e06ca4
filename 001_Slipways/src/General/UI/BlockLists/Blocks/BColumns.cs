/*
 * Lays out one row of text columns and can grow the row's height to fit the tallest column.
 * BColumns collects column specs fluently. AddTo spawns the row and adds it to the list, then
 * spawns one BlkColumn per spec and parents it directly into the row's contents rather than
 * through the list. When AutoAdjustHeight was configured, the row component stores the parameters
 * and recomputes its preferred height in every LateUpdate from the largest line count among its
 * columns.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meve.Extensions;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.LayoutExtensions;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkColumn : MonoBehaviour
    {
        public TextMeshProUGUI text;
    }

    public class BlkColumns : MonoBehaviour
    {
        public RectTransform contents;
        public ExtendedHOrVLayoutGroup layoutGroup;
        public LayoutElement element;

        /// <summary>
        /// Null disables height adjustment; otherwise holds (height per line, extra height).
        /// </summary>
        public (float, float)? _tidyUp;
        /// <summary>
        /// Filled on the first adjustment pass, and looked up again while it is still empty.
        /// </summary>
        private BlkColumn[] _columns = null;

        /// <summary>
        /// Runs every frame once height adjustment is set, so the height follows text changes after
        /// spawning.
        /// </summary>
        private void LateUpdate()
        {
            if (_tidyUp != null)
            {
                AdjustHeightToLines();
            }
        }

        public void AutoAdjustHeight(float perLine, float additional)
        {
            _tidyUp = (perLine, additional);
        }

        private void AdjustHeightToLines()
        {
            if (_columns == null || _columns.Length == 0)
            {
                // ForceMeshUpdate makes textInfo.lineCount valid before the text has been laid
                // out.
                _columns = contents.GetComponentsInChildren<BlkColumn>();
                if (_columns.Length > 0)
                {
                    foreach (var t in _columns.Select(c => c.text))
                    {
                        t.ForceMeshUpdate();
                    }
                }
            }
            var (perLine, additional) = _tidyUp.Value;
            // The tallest column decides the height. Example: line counts 1, 3 and 2 with perLine
            // 20 and additional 10 give 3 × 20 + 10 = 70.
            var lineCount = _columns.MaxBy(c => c.text.textInfo.lineCount).text.textInfo.lineCount;
            // With zero lines, the current preferred height is left as it is.
            if (lineCount == 0)
            {
                return;
            }
            element.preferredHeight = (lineCount * perLine) + additional;
        }
    }

    public class BColumns : IUIBlock
    {
        /// <summary>
        /// Negative width or height means neither a fixed nor a flexible size is applied, so the
        /// prefab values stay.
        /// </summary>
        public const float AutoWidth = -1f;
        public const float AutoHeight = -1f;
        private struct ColumnInfo
        {
            public float width;
            public float align;
            public string contents;
            public float? margins;
        }

        /// <summary>
        /// Forwarded to BlkColumns.AutoAdjustHeight in AddTo.
        /// </summary>
        private (float, float)? _adjustHeight;
        public BColumns AutoAdjustHeight(float perLine, float margin)
        {
            _adjustHeight = (perLine, margin);
            return this;
        }
        private List<ColumnInfo> _columns = new List<ColumnInfo>();
        private float _height = 30f;
        private Vector4 _padding = Vector4.zero;
        public BColumns Height(float height)
        {
            _height = height;
            return this;
        }
        /// <summary>
        /// Stored as x = top, y = right, z = bottom, w = left, and converted to a RectOffset in
        /// AddTo.
        /// </summary>
        public BColumns Padding(float top, float right, float bottom, float left)
        {
            _padding = new Vector4(top, right, bottom, left);
            return this;
        }
        public BColumns Padding(Vector4 padding)
        {
            _padding = padding;
            return this;
        }

        public BColumns Column(float width, float align, string contents, float? margins = null)
        {
            _columns.Add(new ColumnInfo {
                width = width,
                align = align,
                contents = contents,
                margins = margins
            });
            return this;
        }

        /// <summary>
        /// A flexible-width column with weight 1 and empty text and no margin, which absorbs
        /// leftover space.
        /// </summary>
        public BColumns Spacer()
        {
            _columns.Add(new ColumnInfo {
                width = 1f,
                align = 0f,
                contents = "",
                margins = 0f
            });
            return this;
        }

        public void AddTo(HVBlockList list)
        {
            var b = Block.SpawnUI<BlkColumns>();
            // A negative height such as AutoHeight keeps the prefab's preferred height.
            if (_height >= 0f)
            {
                b.GetComponent<LayoutElement>().preferredHeight = _height;
            }
            list.Add(this, b);
            if (_adjustHeight != null)
            {
                b.AutoAdjustHeight(_adjustHeight.Value.Item1, _adjustHeight.Value.Item2);
            }
            foreach (var c in _columns)
            {
                var blk = Block.SpawnUI<BlkColumn>();
                var rt = blk.GetComponent<RectTransform>();
                // Passing false keeps local layout values. Columns are parented by hand and not
                // registered with the list.
                rt.SetParent(b.contents, false);
                // Width above 1 is a fixed preferred width, and 0..1 inclusive is a flexible
                // weight (Spacer's 1 lands here). Example: 200 gives 200 units; 0.5 gives flexible
                // weight 0.5.
                if (c.width > 1f)
                {
                    rt.GetComponent<LayoutElement>().preferredWidth = c.width;
                }
                else if (c.width >= 0f)
                {
                    rt.GetComponent<LayoutElement>().flexibleWidth = c.width;
                }
                // Only exact 0, 0.5 and 1 are matched; any other value is centered like 0.5.
                switch (c.align)
                {
                    case 0.0f:
                        blk.text.alignment = TextAlignmentOptions.TopLeft;
                        break;
                    case 0.5f:
                        blk.text.alignment = TextAlignmentOptions.Top;
                        break;
                    case 1.0f:
                        blk.text.alignment = TextAlignmentOptions.TopRight;
                        break;
                    default:
                        blk.text.alignment = TextAlignmentOptions.Top;
                        break;
                }
                if (c.margins != null)
                {
                    var m = c.margins.Value;
                    // Margin is applied to left and right only.
                    rt.GetComponent<TextMeshProUGUI>().margin = new Vector4(m, 0, m, 0);
                }
                // RectOffset takes left, right, top, bottom, hence the order w, y, x, z. The same
                // value is set on every iteration, and with no columns it is never set.
                b.GetComponent<HGroup>().padding =
                    new RectOffset((int)_padding.w, (int)_padding.y, (int)_padding.x, (int)_padding.z);
                var textColor = UIColors.Text;

                // Contents go through templating and are then colored with the standard UI text
                // color.
                string colored = Meve.Utilities.RichText.WithColor(G.Templating.ProcessString(c.contents, null), textColor);

                blk.text.text = colored;
            }
        }
    }
}
