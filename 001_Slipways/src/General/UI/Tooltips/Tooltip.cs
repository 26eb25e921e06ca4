/*
 * Describes one tooltip as a plain value: its content blocks plus layout settings such as
 * direction, width, offset, delay and padding. The With factories build the block list from
 * strings or ready blocks, and IsEmpty treats null and empty contents alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;

namespace Slipways.General.UI.Tooltips;

public struct Tooltip
{
    public static class Events
    {
        public static readonly Event<IView> TooltipChanged = new(nameof(TooltipChanged));
    }

    public List<IUIBlock>? contents;
    public Direction direction;
    public float width;
    public float? maxWidth;
    public Vector2 offset;
    public float delay;
    public bool stayOnTop;

    public ITooltipped? source;
    public Component? relativeTo;

    public Vector4? padding;

    public BWindow.WindowLook look;

    public string? header;

    public Action<HVBlockList>? cleanUpFn;
    public RectTransform? limitBottom;

    /// <summary>
    /// Null contents make IsEmpty true for this value.
    /// </summary>
    public static readonly Tooltip Empty = new ()
    {
        contents = null, width = -1
    };

    public enum Direction
    {
        Up,
        Down,
        RightWithTopsAligned,
        LeftWithTopsAligned,
        UpWithRightsAligned
    }

    public const float SmallDelay = 0.3f;
    
    public const string HideThisTooltip = "<hide this tooltip>";
    

    public static Tooltip With(string text, float width = -1, Direction? dir = null, Vector2? offset = null, TextStyle? style = null, float delay = 0)
        => With(new[] { Block.Text(text, style: style) }, width, dir, offset, delay);
    
    /// <summary>
    /// Each string becomes a text block in the given style, with an empty split label between
    /// neighbours, so three strings give five blocks.
    /// </summary>
    public static Tooltip With(IEnumerable<string> texts, float width = -1, Direction? dir = null, Vector2? offset = null, TextStyle? style = null, float delay = 0) 
        => With(texts.Select(text => Block.Text(text, style: style)).IntersperseWith<IUIBlock>(new BSplitLabel("")), width, dir, offset, delay);

    public static Tooltip With(IEnumerable<IUIBlock> blocks, float width = -1, Direction? dir = null, Vector2? offset = null, float delay = 0)
    {
        // The blocks are copied into a new list, a missing direction becomes Up and a missing
        // offset becomes zero.
        return new Tooltip
        {
            contents = blocks.ToList(), width = width, direction = dir ?? Direction.Up,
            offset = offset ?? Vector2.zero, delay = delay
        };
    }

    public bool IsEmpty => contents == null || contents.Count == 0;
}
