/*
 * Background colour and text for a small label drawn on a node, with preset colours for bad and
 * good values.
 */
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Lenses;

public struct NodePill
{
    public Color bg;
    public string text;

    public static readonly Color PillBad = new Color(0.56f, 0.13f, 0.13f);
    public static readonly Color PillGood = new Color(0.06f, 0.36f, 0.12f);
}
