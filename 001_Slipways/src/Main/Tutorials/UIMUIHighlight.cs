/*
 * Marks a UI element for highlighting by storing its RectTransform and a set of highlight types,
 * which the spawned VUIHighlight view displays.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Tutorials.Views;
using UnityEngine;

namespace Slipways.Main.Tutorials
{
    [Transient]
    [SpawnsView(typeof(VUIHighlight))]
    public class UIMUIHighlight : Model
    {
        public RectTransform UIElement { get; }
        public HashSet<string> HighlightTypes { get; }

        public UIMUIHighlight(Component uiElement, IEnumerable<string> highlightTypes)
        {
            UIElement = uiElement.GetComponent<RectTransform>();
            // Converted to a set, so duplicate highlight types collapse into one.
            HighlightTypes = highlightTypes.ToSet();
        }
    }
}
