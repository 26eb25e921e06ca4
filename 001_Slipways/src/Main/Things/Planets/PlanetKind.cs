/*
 * Defines planet kinds loaded one per row from the "Planet Types" data sheet. Each row gives a
 * display name, a generation engine name, two colors and named generation parameters. ReadRow
 * builds each kind, and ReadParams parses the multi-line parameter cell. FromTypedID maps
 * "planet."-prefixed strings back to kinds, and the localized helpers format kind names for text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.Main.Generation.Parameters;
using UnityEngine;
using Dorsadex;
using static Dorsadex.DataRowCommonParsing;

namespace Slipways.Main.Things.Planets
{
    public class PlanetKind : StackedDataDriven<PlanetKind>
    {
        public const string TypeString = "planet";

        public static string SheetName => "Planet Types";

        public static Func<IDataRow, PlanetKind> CreateRowReader(ServiceRegistry services) => ReadRow;
    
        /// <summary>
        /// Parameters go into a dictionary keyed by name, so two parameters with the same name in
        /// one row make ToDictionary throw.
        /// </summary>
        private static PlanetKind ReadRow(IDataRow row)
        {
            return new PlanetKind(row["ID"])
            {
                DisplayName = row["Name"],
                GenerationEngine = row["Engine"],
                Colors = new[] { Color(row, "Color 1"), Color(row, "Color 2") },
                Parameters = ReadParams(row["Parameters"]).ToDictionary(p => p.Name),
            };
        }
        
        private static readonly char[] ParamSeparator = { ':' };

        /// <summary>
        /// Splits at the first colon only and trims both parts, so "size: 1:2" gives name "size"
        /// and value "1:2". Lines without a colon are skipped, and a null cell yields no
        /// parameters.
        /// </summary>
        private static IEnumerable<GenerationParameter> ReadParams(string paramString)
        {
            if (paramString == null)
            {
                yield break;
            }
            
            var lines = paramString.Split('\n');
            foreach (var line in lines.Where(l => l.Contains(ParamSeparator[0])))
            {
                var parts = line.Split(ParamSeparator, 2).Select(s => s.Trim()).ToArray();
                yield return new GenerationParameter(parts[0], parts[1]);
            }
        }
        
        /// <summary>
        /// The inverse of FromTypedID: an ID "x" becomes "planet.x".
        /// </summary>
        public string TypedID => $"{TypeString}.{ID}";
        private string DisplayName { get; set; }
        public override string LName => Localization.L($"planet_kind.{ID}", DisplayName);
        
        public Color[] Colors { get; private set; }
        public string GenerationEngine { get; private set; }
        public Dictionary<string, GenerationParameter> Parameters { get; private set; }

        private PlanetKind(string id) : base(id) { }

        public static PlanetKind FromTypedID(string typedID)
        {
            try
            {
                // Strips the "planet." text before the lookup; an ID given without the prefix is
                // looked up unchanged.
                return All[typedID.Replace($"{TypeString}.", "")];
            }
            catch (KeyNotFoundException)
            {
                // Rethrows with the unmatched typed ID in the message.
                throw new KeyNotFoundException("Unknown planet type: '" + typedID + "'.");
            }
        }

        public override string LReference => $"*{Localization.PlanetTypeReferenced(LName)}*";
        
        public static string LInContextOf(IEnumerable<PlanetKind> planetKinds) => Localization.CommaList("planet.context", planetKinds.Select(k => $"*{Localization.PlanetTypeReferenced(k.LName)}*"));

        public static string LInAllContexts() => Localization.L("planet.all_contexts", "on *all planets*");
    }
}
