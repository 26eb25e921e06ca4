using System.Collections.Generic;
using System.Text.RegularExpressions;
using Meve.Utilities;
using Meve.Worlds.Services;
using Slipways.General.UI;
using Slipways.Main.Things.Nodes.Products;
using UnityEngine;

namespace Slipways.General.Templates.Processors
{
    /// <summary>
    /// Turns the texts' own markup into rich text: a style marker ("[s:Good]-10%[/s]") into the
    /// style of that name, emphasis ("*Amuun*") into the "HighlightColor" option's colour, and an
    /// icon (":star:", a resource by its ID, ":$:") into its sprite tag; a caret (":^star:") tints
    /// the sprite with the text's colour.
    /// </summary>
    public class MarkupExpander : Service, ITemplateProcessor
    {
        /// <summary>
        /// The marked text holds no other marker, so nested markers are styled from the inside out.
        /// </summary>
        private static readonly Regex RStyle = new Regex(@"\[s:([^\[\]]+)\]((?:(?!\[s:)[\s\S])*?)\[/s\]");
        /// <summary>
        /// Emphasis starts and ends next to its text, so a lone or spaced asterisk stays as it is.
        /// </summary>
        private static readonly Regex REmphasis = new Regex(@"\*([^*\s](?:[^*]*?[^*\s])?)\*");
        /// <summary>
        /// No space stands inside an icon's colons, so a colon after a word ("Granted by: x") stays.
        /// </summary>
        private static readonly Regex RIcon = new Regex(@":(\^?)([^\s:<>""]+):");
        private static readonly Regex RIconName = new Regex(@"^[a-z][a-z0-9_]*$");

        public IReadOnlyDictionary<string, object> ProvideDefaults() => new Dictionary<string, object>
        {
            ["HighlightColor"] = UIColors.TextHighlight,
        };

        public string Process(IReadOnlyDictionary<string, object> configuration, string input)
        {
            string styled;
            while ((styled = RStyle.Replace(input, match => TextStyle.Styled(match.Groups[2].Value, match.Groups[1].Value))) != input)
                input = styled;
            var highlight = (Color) configuration["HighlightColor"];
            input = REmphasis.Replace(input, match => match.Groups[1].Value.WithColor(highlight));
            return RIcon.Replace(input, match =>
            {
                var name = match.Groups[2].Value;
                // A resource's ID names its icon; other names are the sprite's own.
                if (Resource.All.TryGetValue(name, out var resource))
                    name = resource.Icon;
                else if (!RIconName.IsMatch(name))
                    return match.Value;
                return match.Groups[1].Value == "^" ? $"<sprite name=\"{name}\" tint=1>" : $"<sprite name=\"{name}\">";
            });
        }
    }
}
