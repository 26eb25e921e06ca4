/*
 * Loads planet name roots from the "Planet Names" sheet, each optionally tied to a set of planet
 * kinds. A deck derives a planet's name from its identifier. NameFor seeds a random generator with
 * the identifier, so the same identifier always yields the same root and numeral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Meve.Worlds.Models;
using Slipways.General.GameData;
using Dorsadex;
using static Dorsadex.DataRowCommonParsing;

namespace Slipways.Main.Things.Planets
{
    public class PlanetName: StackedDataDriven<PlanetName>
    {
        public static string SheetName => "Planet Names";
        
        public static Func<IDataRow, PlanetName> CreateRowReader()
        {
            return ReadKind;
        }

        private static PlanetName ReadKind(IDataRow row)
        {
            var planetKinds = RefList(row, "Planet Types", PlanetKind.All);
            
            return new PlanetName(row["ID"])
            {
                PlanetKinds = planetKinds.Count > 0 ? new HashSet<PlanetKind>(planetKinds) : null,
            };
        }

        public override string LName => ID;
        
        public HashSet<PlanetKind> PlanetKinds { get; private set; }
        
        private PlanetName(string id) : base(id) { }
    }
    
    public class PlanetNameDeck : Model
    {
        private static readonly string[] RomanNumerals =
        {
            "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX",
        };

        public (PlanetName, string) NameFor(string planetIdentifier)
        {
            var rng = Randomness.SeededRNG(planetIdentifier);
            var nameRoot = rng.Pick(PlanetName.AllList);

            // A root that already contains a space is used as the full name without a numeral.
            if (nameRoot.LName.Contains(" "))
            {
                return (nameRoot, nameRoot.LName);
            }
            
            // The numeral is drawn from the same generator after the root, so both picks depend on
            // the identifier. For example, root "Root" with numeral "IV" gives "Root IV".
            var numeral = rng.Pick(RomanNumerals);
            return (nameRoot, $"{nameRoot.LName} {numeral}");
        }
    }
}
