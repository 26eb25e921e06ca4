/*
 * Builds UI block sequences for the score screens from a Scoring instance. GenerateScoreBlocks
 * opens a vertical group and streams one row per rule from GenerateScoringItems. It then closes
 * the group and adds a tinted section with the total and the rank's star sprites. Rule scores are
 * recomputed by calling each scorer again, not reused from GetTotals. GenerateRankTooltip reads
 * the world's single Scoring to show the current rank and the next threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Huds;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Triggers;
using TMPro;
using UI = Slipways.General.UI;
using UnityEngine;
using UnityEngine.UI;
using static Slipways.General.Localizations.Localization;


namespace Slipways.Main.Empires.Scores
{
    public static class ScoringViews
    {
        public static IEnumerable<IUIBlock> GenerateScoreBlocks(Scoring scoring, bool final)
        {
            var (totalScore, rank) = scoring.GetTotals();

            // Every block yielded before Block.End lands inside this vertical group, so the End
            // must follow the items.
            yield return new BVertical("alignment", TextAnchor.UpperCenter, "spacing", 3f, "width", 480f);
            foreach (var block in GenerateScoringItems(scoring))
            {
                yield return block;
            }
            yield return Block.End();
            
            yield return Block.Space(10f);

            string totalScoreText;
            if (final)
            {
                // The localized text fills {1} with the total; final only switches which label is
                // used.
                totalScoreText = L("menus.scoring.final_score", "<align=center>*Final score: {1}*", totalScore);
            }
            else
            {
                totalScoreText = L("menus.scoring.total_score", "<align=center>*Total score: {1}*", totalScore);
            }

            // Uses the standard star pattern for the rank.
            var starText = ScoreRanks.SpriteString(rank);
            var totalBlock = Block.Text(totalScoreText + "\n" + starText, 0f);
            
            // Wrap yields several blocks, which are passed through one by one.
            foreach (var block in BColoredSection.Wrap(new Color(0.5f, 0.5f, 0.7f), totalBlock, new Vector4(4,0,-8,0)))
            {
                yield return block;
            }
        }

        public static IEnumerable<IUIBlock> GenerateScoringItems(Scoring scoring, string itemPrefab = null, bool useItemForMultipliers = false)
        {
            // A divider comes before the first row and after each rule that is shown.
            yield return new BRowDivider();
            foreach (var item in scoring.ScoringRules)
            {
                var ruleScore = item.GetScore();
                // A rule whose script returns null gets no row.
                if (ruleScore == null) continue;

                if (ruleScore.Kind == ScoreKind.Addition)
                {
                    var bItem = BTableRow.Make()
                        .AddLeft(0.02f, (string)ruleScore.Title)
                        .AddCentered(0.6f, ruleScore.Description)
                        .AddRight(0.98f, $"{(int)ruleScore.Value}:star:")
                        .Tooltip(() => ruleScore.Source.Description);
                    
                    yield return bItem;
                    yield return new BRowDivider();
                }
                else if (ruleScore.Kind == ScoreKind.Multiplier)
                {
                    // Multipliers show only their description, centred.
                    yield return BTableRow.Make()
                        .AddCentered(0.5f, ruleScore.Description)
                        .Tooltip(() => ruleScore.Source.Description);
                    yield return new BRowDivider();
                }
            }
        }

        public static string StarsText(int stars, int outOf)
        {
            // Example: 2 stars out of 5 gives two filled star tags and three empty ones.
            return Enumerable.Range(1, outOf).Select(n => n <= stars ? ":star:" : ":star_empty:").JoinToString("");
        }

        public static string GenerateRankTooltip(World world)
        {
            var scoring = world.Only<Scoring>();
            var (totalScore, totalRank) = scoring.GetTotals(1);
            // A null rank from NextRank marks the top rank, and in that case the second line is
            // left out.
            var (nextRank, nextPoints) = scoring.NextRank(totalScore);
            
            var currentName = (string)scoring.RankName(totalRank);
            var body = (string)Localization.LS("cond.game_end.rank", "*Rank*: {1}", currentName);
            if (nextRank is { } next)
            {
                body += "\n" + (string)Localization.LS("cond.game_end.rank.next", "Next rank at *{1}* points.", nextPoints);
            }
            body = RichText.Aligned(body, "left");

            return body;
        }
    }
}
