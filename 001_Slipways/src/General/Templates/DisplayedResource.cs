/*
 * Pairs a resource with its icon, display flags and its place within a group, and defines bit
 * flags for arrow and tint styling.
 */
using System;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.General.Templates
{
    public struct DisplayedResource
    {
        public Resource resource;
        public string icon;
        public ResourceDisplayFlags flags;
        public int indexInGroup;
        public int groupSize;
    }

    [Flags]
    public enum ResourceIOFlags
    {
        NormalStyle = 0,
        DashedArrow = 1 << 0,
        AlwaysShowArrow = 1 << 1,
    }

    [Flags]
    public enum ResourceDisplayFlags
    {
        NormalStyle = 0,
        GrayedOut = 1 << 0,
        RedHighlight = 1 << 1,
        /// <summary>
        /// Value 3: both the red and gray tint bits set at once.
        /// </summary>
        Invisible = RedHighlight | GrayedOut,
        HalfDimmed = 1 << 2,
        /// <summary>
        /// Value 7, covering the three tint bits, so CrossedOut and Locked fall outside it.
        /// </summary>
        TintMask = RedHighlight | GrayedOut | HalfDimmed,
        CrossedOut = 1 << 3,
        Locked = 1 << 4,
    }
}
