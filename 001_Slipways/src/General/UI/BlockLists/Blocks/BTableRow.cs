using System;
using System.Collections.Generic;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Meve.Worlds.Views;

namespace Slipways.General.UI.BlockLists.Blocks
{
    /// <summary>
    /// Fluent description of a table row: chain AddLeft, AddCentered, AddRight, Tooltip and
    /// SetStyle, then add it to a list.
    /// </summary>
    public class BTableRow : IUIBlock
    {

        /// <summary>
        /// Position places the anchor as a fraction of row width, Alignment sets which part of the
        /// column sits there, and Offset shifts it in pixels. With Position 0.5, Alignment 1 and
        /// Offset -10, the column's right edge sits 10 pixels left of the row centre.
        /// </summary>
        public class Column
        {
            public float Alignment { get; set; }
            public float Position { get; set; }
            public string Text { get; set; }
            public string Icon { get; set; }
            public float Offset { get; set; }
        }

        public string Prefab { get; private set; } = nameof(BlkHVTableRow);

        public List<Column> Columns { get; private set; } = new List<Column>();
        /// <summary>
        /// Must match a key in the row prefab's rowStyles, or setup throws.
        /// </summary>
        public string RowStyle { get; private set; } = "normal";
        public bool PadNavigable { get; private set; } = true;
        public Func<string> TooltipFunc { get; private set; }

        public static BTableRow Make()
        {
            return new BTableRow();
        }
        
        /// <param name="position">A normalized position, where 0 is the leftmost side and 1 is the rightmost side. This is easy, but if you want fancy offsets, include an offset.</param>
        /// <param name="text">The content of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="icon">The icon of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="offset">The amount to shift the column in its normalized position, in whole pixels.</param>
        public BTableRow AddLeft(float position, string text = null, string icon = null, float offset = 0f)
        {
            return AddColumn(position, 0f, text, icon, offset);
        }
        
        /// <param name="position">A normalized position, where 0 is the leftmost side and 1 is the rightmost side. This is easy, but if you want fancy offsets, include an offset.</param>
        /// <param name="text">The content of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="icon">The icon of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="offset">The amount to shift the column in its normalized position, in whole pixels.</param>
        public BTableRow AddCentered(float position, string text = null, string icon = null, float offset = 0f)
        {
            return AddColumn(position, 0.5f, text, icon, offset);
        }
    
        /// <param name="position">A normalized position, where 0 is the leftmost side and 1 is the rightmost side. This is easy, but if you want fancy offsets, include an offset.</param>
        /// <param name="text">The content of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="icon">The icon of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="offset">The amount to shift the column in its normalized position, in whole pixels.</param>
        public BTableRow AddRight(float position, string text = null, string icon = null, float offset = 0f)
        {
            return AddColumn(position, 1f, text, icon, offset);
        }
        
        /// <param name="position">A normalized position, where 0 is the leftmost side and 1 is the rightmost side. This is easy, but if you want fancy offsets, include an offset.</param>
        /// <param name="alignment">How to think about the position percentage, inside the column. 0 is left, .5 is center, and 1 is right.</param>
        /// <param name="text">The content of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="icon">The icon of the column, or null if there is none. The exact pixel size should be customized by settings in the BlkTableColumn.</param>
        /// <param name="offset">The amount to shift the column in its normalized position, in whole pixels.</param>
        public BTableRow AddColumn(float position, float alignment, string text = null, string icon = null, float offset = 0f)
        {
            Columns.Add(new Column(){Position = position, Alignment = alignment, Text = text, Icon = icon, Offset = offset});
            return this;
        }


        /// <summary>
        /// Null or empty tooltip text means no tooltip is shown.
        /// </summary>
        public BTableRow Tooltip(Func<string> tooltipFunc)
        {
            TooltipFunc = tooltipFunc;
            return this;
        }
        
        public BTableRow SetStyle(string style)
        {
            RowStyle = style;

            // Only the exact "header" style turns off gamepad navigation; switching back to
            // another style does not turn it on again.
            if (style == "header") DisablePadNavigation();
            return this;
        }

        /// <summary>
        /// Change the prefab used for this block list row.
        /// This prefab *must* hold a BlkHVTableRow.
        /// </summary>
        public BTableRow SetPrefab(string prefab)
        {
            Prefab = prefab;
            return this;
        }

        public BTableRow DisablePadNavigation()
        {
            PadNavigable = false;
            return this;
        }

        public void AddTo(HVBlockList list)
        {
            // The prefab is loaded by name, so a custom prefab must carry a BlkHVTableRow.
            var blk = list.ViewSystem.SpawnHeadless<BlkHVTableRow>(null, Prefab);
            blk.Setup(list, this);
            list.Add(this, blk);
        }
    }

}
