using System.Collections.Generic;
using System.Text.RegularExpressions;
using Meve.Worlds.Services;
using Slipways.General.Localizations;
using Slipways.Main.Things.Connections;

namespace Slipways.General.Templates.Processors
{
    /// <summary>
    /// Expands references to game things ("[[ref:quality.fertile]]", "[[ref:level.3]]") and what
    /// an effect unlocks ("[[unlock:project.orbital_farm]]") into their names in bold, drops hidden
    /// references ("[[hidden:...]]"), and explains a reference in full for briefings.
    /// </summary>
    public class RefExpander : Service, ITemplateProcessor
    {
        /// <summary>
        /// What a reference stands for: a short phrase for running text, and a title with a
        /// description where there is room to explain it. Either description may be null.
        /// </summary>
        public class ResolvedInfo
        {
            public string shortExplanation;
            public string descriptionTitle;
            public string fullDescription;
        }

        /// <summary>
        /// The tag names the form; the typed ID runs to the closing brackets and may hold dots,
        /// dashes and underscores.
        /// </summary>
        private static readonly Regex RReference = new Regex(@"\[\[(ref|unlock|hidden):([^\[\]]+?)\]\]");

        public IReadOnlyDictionary<string, object> ProvideDefaults() => null;

        public string Process(IReadOnlyDictionary<string, object> configuration, string input)
        {
            return RReference.Replace(input, match =>
            {
                if (match.Groups[1].Value == "hidden") return "";
                var (kind, id) = SplitTypedId(match.Groups[2].Value);
                return $"*{ResolveReference(kind, id).descriptionTitle}*";
            });
        }

        /// <summary>
        /// Connection kinds explain themselves; anything else is explained by its localized name
        /// ("kind.id", a level's "planet_level.id") and, when the texts have one, its description
        /// ("kind.id.description").
        /// </summary>
        public static ResolvedInfo ResolveReference(string kind, string id)
        {
            if (kind == "connection")
            {
                return ConnectionKinds.ConnectionKindReference(id);
            }

            string typedId = (kind == "level" ? "planet_level" : kind) + "." + id;
            string name = Localization.L(typedId);
            string descriptionId = typedId + ".description";
            return new ResolvedInfo
            {
                shortExplanation = $"*{name}*",
                descriptionTitle = name,
                fullDescription = Localization.IsTranslated(descriptionId) ? Localization.L(descriptionId) : null,
            };
        }

        private static (string kind, string id) SplitTypedId(string typedId)
        {
            // Only the first dot separates the kind: "level.3" and "cond.deep.space" both work.
            int dot = typedId.IndexOf('.');
            return dot < 0 ? (typedId, "") : (typedId.Substring(0, dot), typedId.Substring(dot + 1));
        }
    }
}
