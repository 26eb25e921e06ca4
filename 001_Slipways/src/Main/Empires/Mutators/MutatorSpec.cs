/*
 * Describes one mutator, read from JSON or filled from a script dictionary, and formats its score
 * modifier for display. The modifier string styles increases as Bad and decreases as Good unless
 * the colours are reversed. The label and the tooltip both build on this modifier or the same sign
 * test.
 */
using Newtonsoft.Json;
using Slipways.General.Localizations;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI;
using Slipways.Main.Scripts;
using System;
using System.Collections.Generic;
using UnityEngine;
using Meve.Utilities;

namespace Slipways.Main.Empires.Mutators
{
    [Serializable]
    public class MutatorSpec
    {
        [JsonProperty]
        public string Id { get; private set; }

        [JsonProperty]
        public List<string> Packages { get; private set; } = new();

        [JsonProperty]
        public LocalizedString Label { get; private set; }

        [JsonProperty]
        public LocalizedString Description { get; private set; }

        [JsonProperty]
        public bool Hidden { get; private set; }

        [JsonProperty]
        public string Kind { get; private set; }

        [JsonProperty]
        public int ScoreModifier { get; private set; }

        [JsonProperty]
        public List<string> Conditions { get; private set; } = new();

        [JsonProperty]
        public List<string> Effects { get; private set; } = new();

        public static MutatorSpec From(IDictionary<object, object> pyDict)
        {
            return ScriptHelpers.FillFieldsFromPythonDict(new MutatorSpec(), pyDict);
        }

        public string LabelWithModifier(bool parens = true)
        {
            // Example: modifier 20 with parens gives the label, a space, then ([s:Bad]+20%[/s]).
            string result = Label;
            string scoreFragment = GetModifierString();
            if (parens) result += $" ({scoreFragment})";
            else result += $" {scoreFragment}";
            return result;
        }

        public string GetModifierString(bool reverseColors = false)
        {
            string good = reverseColors ? "[s:Bad]" : "[s:Good]";
            string bad = reverseColors ? "[s:Good]" : "[s:Bad]";
            // Positive values get an explicit plus and negatives carry their own minus, so -10
            // gives [s:Good]-10%[/s], while zero gets no style tag.
            if (ScoreModifier > 0) return $"{bad}+{ScoreModifier}%[/s]";
            else if (ScoreModifier < 0) return $"{good}{ScoreModifier}%[/s]";
            else return "+0%";
        }

        #region UI

        public Tooltip GenerateTooltip()
        {
            string text = $"{Description}";
            // A zero modifier adds no score line, leaving just the description.
            if (ScoreModifier > 0)
            {
                text += RichText.ParagraphSpacer();
                text += Localization.LS("mutator.score_increase", parameters: ScoreModifier);
            }
            else if (ScoreModifier < 0)
            {
                text += RichText.ParagraphSpacer();
                // The decrease text receives the magnitude, so -10 is passed as 10.
                text += Localization.LS("mutator.score_decrease", parameters: Math.Abs(ScoreModifier));
            }

            // Make the tooltip appear in the Up direction.
            return Tooltip.With(text, 300, Tooltip.Direction.Up, offset: Vector2.up * 3, style: TextStyle.TooltipLight);
        }

        #endregion
    }
}
