/*
 * Loads perk kinds from the "Perks" sheet and keeps each race's Perks list matched to the loaded
 * perks. ReadFrom reads the rows through the base loader, then empties every race's list and adds
 * each perk to its own race. ClearData empties those lists before clearing the base data. Each row
 * gives an ID, a name, short text, one race and a column of declarative effects parsed against all
 * effect types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using Slipways.General.Localizations;
using Slipways.Main.Technologies;
using Dorsadex;

namespace Slipways.Main.Empires.Races.Perks {
    public class PerkKind : StackedDataDriven<PerkKind> {

        public static void ClearData()
        {
            ClearLinks();
            StackedDataDriven<PerkKind>.ClearData();
        }

        /// <summary>
        /// This hides the base static ReadFrom, so race linking only happens when the call goes
        /// through PerkKind.
        /// </summary>
        public static new void ReadFrom(string sourceID, IDataSource dataSource, Meve.Worlds.Services.ServiceRegistry services)
        {
            StackedDataDriven<PerkKind>.ReadFrom(sourceID, dataSource, services);
            ClearLinks();
            LinkToRaces();
        }

        public static string SheetName => "Perks";

        public static Func<IDataRow, PerkKind> CreateRowReader() {
            // Built once and shared by every row this reader parses.
            var effectParser = DeclarativeEffects.ColumnParser<IEffectActivation>(EffectTypes.All);

            return row => {
                var perk = new PerkKind(DataRowCommonParsing.String(row, "ID")) {
                    BaseName = DataRowCommonParsing.String(row, "Name"),
                    ShortText = DataRowCommonParsing.String(row, "Short Text"),
                    Race = DataRowCommonParsing.Ref<Race>(row, "Race", Race.All, false),
                    Effects = DataRowCommonParsing.ParseWith(row, "Effects", effectParser).ToList()
                };

                return perk;
            };
        }


        private static void ClearLinks()
        {
            foreach (var race in Race.AllList)
            {
                // Only races in Race.AllList are cleared.
                race.Perks.Clear();
            }
        }

        private static void LinkToRaces()
        {
            ClearLinks();

            foreach (var perk in AllList)
            {
                // A perk whose Race is null makes this throw a NullReferenceException.
                perk.Race.Perks.Add(perk);
            }
        }

        private PerkKind(string id) : base(id)
        {
        }

        /// <summary>
        /// Example: ID "x" gives "perk.x", which LName uses as the key passed to L along with
        /// BaseName.
        /// </summary>
        public string TypedID => $"perk.{ID}";

        public string BaseName { get; private set; }

        public override string LName => TypedID.L(BaseName);

        public string ShortText { get; private set; } // Briefly describes the perk.

        public Race Race { get; private set; } // Only one race can have a given perk.

        public List<DeclarativeEffect<IEffectActivation>> Effects { get; private set; }

        /// <summary>
        /// Worked out again on every access.
        /// </summary>
        public string LEffectsDescription => DeclarativeEffects.DescribeEffects(Effects);
    }
}
