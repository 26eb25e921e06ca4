/*
 * Turns an industry kind's levels into a rich-text block with one line per distinct explanation.
 * AllLevelsSummarized maps each level to a LevelItem and drops those with blank text. It then
 * folds neighbouring items with identical text into one "N+" entry and formats each with the
 * Settings, highlighting the chosen level.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Zooms.Information
{
    public static class IndustryLevelFormatting
    {
        /// <summary>
        /// Each item is one displayed line. number is the 1-based level shown to the player, and
        /// representsMultiple marks a merged run.
        /// </summary>
        struct LevelItem
        {
            public bool highlighted;
            public bool representsMultiple;
            public int number;
            public string explanationText;

            public bool IsSame(LevelItem other) => explanationText == other.explanationText;

            /// <summary>
            /// A merged item keeps the lower number and stays highlighted if either part was, so
            /// the current level is still marked inside a run.
            /// </summary>
            public LevelItem Merge(LevelItem other) =>
                new LevelItem
                {
                    representsMultiple = true, 
                    number = System.Math.Min(number, other.number),
                    highlighted = highlighted || other.highlighted,
                    explanationText = explanationText
                };

            public string Format(Settings settings)
            {
                var label = L("industry.level_prefix", "Level {1}:",
                    representsMultiple 
                      ? $"{number}+"
                      : $"{number}");
                label = settings.labelStyle.Apply(label);
                // The explanation is placed at a fixed em offset so lines align, and it is sized
                // as a percentage (1.25 gives 125%). Invariant keeps a decimal point in these tags
                // under any culture.
                label += System.FormattableString.Invariant(
                    $"<pos={settings.iconPos}em><voffset={settings.iconVOffset}em><size={settings.iconSize * 100}%>{explanationText}</size></voffset>");

                if (highlighted)
                {
                    label = label.WithColor(settings.highlightColor);
                }
                else
                {
                    label = label.TintSprites(settings.inactiveSpriteTint);
                }

                return label;
            }
        }

        public class Settings
        {
            public TextStyle labelStyle = TextStyle.IndustryLevelLabel;
            public Color highlightColor = UIColors.TextHighlight;
            public Color inactiveSpriteTint = UIColors.SpriteInactive;
            /// <summary>
            /// -1 is the default when no level is to be highlighted. It is compared with the
            /// 0-based level Number, not the displayed number.
            /// </summary>
            public int highlightedLevel = -1;
            public float iconPos = 5f;
            public float iconVOffset = -0.1f;
            public float iconSize = 1.25f;
        }

        public static string AllLevelsSummarized(INode node, IndustryKind kind, Settings settings = null)
        {
            settings ??= new Settings();
            
            var levelList = kind.Levels
                .Select(lv => new LevelItem
                {
                    number = lv.Number + 1,
                    explanationText = lv.DisplayedTextForNode(node),
                    highlighted = lv.Number == settings.highlightedLevel,
                })
                .Where(lv => !string.IsNullOrWhiteSpace(lv.explanationText))
                .ToList();

            // Merge consecutive levels with same text
            var i = 1;
            // Merging compares neighbours after blank levels are removed. If levels 2, 3 and 4
            // share text, they collapse into one "Level 2+" line; the same index is checked again
            // so that longer runs fold in.
            while(i < levelList.Count)
            {
                if (levelList[i].IsSame(levelList[i - 1]))
                {
                    var elem = levelList[i].Merge(levelList[i - 1]);
                    levelList[i - 1] = elem;
                    levelList.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            
            // Lines are separated by an empty line at 10% size, which gives a small vertical gap.
            return levelList
                .Select(i => i.Format(settings))
                .JoinToString("\n<size=10%>\n</size>");
        }
    }
}
