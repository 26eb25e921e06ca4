/*
 * Builds the block list for the odometer screen. It starts with a heading and rows for the
 * all-time totals, then adds a spacer, a heading and record rows for each play context. Values
 * come from Odometer.TotalValue, so they include the stats of the game in progress as well as the
 * saved ones.
 */
using System.Collections.Generic;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.RunResults.Odo
{
public static class OdoDisplay
{
    public static IEnumerable<IUIBlock> OdoInformation(Odometer odo, IEnumerable<string> contexts)
    {
        yield return new BText($"{LS("ui.odo.totals")}", style: TextStyle.SmallCenteredHeading);

        foreach (var block in Rows(odo, OdoStat.TotalsOdoKeys()))
        {
            yield return block;
        }
        
        foreach (var context in contexts)
        {
            // Each context must have the "base+difficulty" form that OdoStat builds, or split[1]
            // throws. For example, "standard_known+reasonable" gives the base "standard_known" and
            // the difficulty ID "reasonable".
            var split = context.Split('+');
            var contextBase = split[0];
            var contextDifficulty = new DifficultyLevel(split[1]);
            
            yield return Block.Space(16);

            var contextSingular = contextBase;
            if (contextSingular == "sandbox")
            {
                // the only exception so far
                contextSingular = "endless";
            }
            
            // The heading key is picked by mode, as in "ui.odo.maxes_in_standard_known", and the
            // difficulty's localized name is passed as the argument.
            yield return new BText($"{LS($"ui.odo.maxes_in_{contextSingular}", null, contextDifficulty.LSName)}",
                style: TextStyle.SmallCenteredHeading);
            foreach (var block in Rows(odo, OdoStat.MaximumOdoKeys(context)))
            {
                yield return block;
            }
        }
    }

    private static IEnumerable<IUIBlock> Rows(Odometer odo, IEnumerable<OdoKey> stats)
    {
        // One divider comes before the first row and one follows each row, so every row is framed.
        // An empty key list still yields one divider.
        yield return new BRowDivider();
        foreach (var key in stats)
        {
            var value = odo.TotalValue(key);

            var row = BTableRow.Make()
                .AddLeft(0.02f, key.Stat.LSLabel)
                .AddRight(0.98f, key.Stat.FormatValue(value));
            yield return row;
            yield return new BRowDivider();
        }
    }
}
}
