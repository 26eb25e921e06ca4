/*
 * Builds tooltip text describing the stats of a basic difficulty level from a fixed table keyed by
 * the level's ordinal. Levels that are not basic get null; for the others, one localized line is
 * formatted per stat, the lines are joined with newlines and the light comment style is applied.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Slipways.General.Localizations;
using Slipways.General.UI;

namespace Slipways.Main.Empires.Difficulties;

public static class DifficultyTooltips
{
    public static string DifficultyDetails(DifficultyLevel lv)
    {
        // Matched by ID against the basic levels, so any other level gets no details.
        if (!DifficultyLevel.BasicLevels.Any(blv => blv.ID == lv.ID))
        {
            return null;
        }

        var ordinal = lv.Ordinal;
        // Ordinals 0 to 3 have entries; ordinal 1, for example, yields income 6, starting wealth
        // 125, happiness limit 60 and ruins bonus 3.
        var data = DataForDifficulty.GetOr(ordinal);
        // The planet distribution line is localized straight from the ordinal; the other lines
        // show numbers from the table.
        var lines = new string[]
        {
            Localization.LS("ui.difficulty.detail.income", null, data.basePlanetIncome),
            Localization.LS("ui.difficulty.detail.planet_distribution", null, Localization.L(
                $"ui.difficulty.planet_distribution.{ordinal}")),
            Localization.LS("ui.difficulty.detail.starting_wealth", null, data.startingWealth),
            Localization.LS("ui.difficulty.detail.happiness_limit", null, data.unrest),
            Localization.LS("ui.difficulty.detail.ruin_explore", null, data.ruinsBonus),
        };
        return TextStyle.TooltipLightComment.Apply(lines.JoinToString("\n"));
    }

    public class DifficultyData
    {
        public int basePlanetIncome;
        public int planetDistribution;
        public int startingWealth;
        public int unrest;
        public int ruinsBonus;
    }

    /// <summary>
    /// Higher ordinals lower income, starting wealth and ruins bonus while raising unrest; ordinals
    /// 2 and 3 differ only in income and planet distribution.
    /// </summary>
    public static Dictionary<int, DifficultyData> DataForDifficulty = new()
    {
        {
            0, new DifficultyData
            {
                basePlanetIncome = 8,
                planetDistribution = 0,
                startingWealth = 175,
                unrest = 30,
                ruinsBonus = 4
            }
        },
        {
            1, new DifficultyData
            {
                basePlanetIncome = 6,
                planetDistribution = 1,
                startingWealth = 125,
                unrest = 60,
                ruinsBonus = 3
            }
        },
        {
            2, new DifficultyData
            {
                basePlanetIncome = 5,
                planetDistribution = 2,
                startingWealth = 100,
                unrest = 70,
                ruinsBonus = 2
            }
        },
        {
            3, new DifficultyData
            {
                basePlanetIncome = 4,
                planetDistribution = 3,
                startingWealth = 100,
                unrest = 70,
                ruinsBonus = 2
            }
        },
    };
}
