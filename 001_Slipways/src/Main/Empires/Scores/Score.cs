/*
 * Models one scoring contribution from a scripted rule and turns ranks into star displays. A Score
 * is either an additive amount, optionally capped, or a multiplier. Scoring folds a list of them
 * into a total by calling Apply in order, with each one receiving the running total. ScoreRanks
 * maps a rank to a row of pattern characters for each mode, then maps each character to an inline
 * sprite tag, or to an icon name with a scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Localizations;
using UnityEngine;


namespace Slipways.Main.Empires.Scores
{
    public abstract class Score
    {
        /// <summary>
        /// Set by ScriptedScorer.GetScore after the script builds the score. Title and the tooltips
        /// read through it, so it must be set before they are used.
        /// </summary>
        public ScriptedScorer Source { get; set; }
        public ScoreKind Kind { get; protected set; }
        public LocalizedString Title => Source.Title;
        public string Description { get; protected set; }
        public float Value { get; protected set; }
        public int? Cap { get; protected set; }
        /// <summary>
        /// Optional short label; when it is null, ShortString falls back to Description wrapped as
        /// a localization-independent string.
        /// </summary>
        public LocalizedString _short;

        protected Score(ScoreKind kind, string description, float value, int? cap)
        {
            Kind = kind;
            Description = description;
            Value = value;
            Cap = cap;

            // The cap only clamps from above: value 12 with cap 10 stores 10, and value 7 with cap
            // 10 stays 7.
            if (Cap is { } cap2)
            {
                Value = Math.Min(Value, cap2);
            }
        }

        public static Score Add(string description, int value, int? cap = null)
        {
            return new SimpleScore(description, value, cap);
        }

        public static Score Multiplier(string description, float value)
        {
            return new ScoreMultiplier(description, value);
        }

        public LocalizedString ShortString => _short ?? Localization.LS("special.localization_independent", null, Description);

        /// <summary>
        /// Both overloads return this, so the call can be chained onto Add or Multiplier.
        /// </summary>
        public Score WithShort(LocalizedString str)
        {
            _short = str;
            return this;
        }

        public Score WithShort(string localizationIndependentStr)
        {
            _short = Localization.LS("special.localization_independent", null, localizationIndependentStr);
            return this;
        }
        
        public class SimpleScore : Score
        {
            /// <summary>
            /// Example: value 7 with cap 10 shows "7/10:mission:", and without a cap "7:star:". F0
            /// rounds the float to whole digits.
            /// </summary>
            public override string ValueText => (Cap is int cap) ? $"{Value:F0}/{cap}:mission:" : $"{Value:F0}:star:";
        
            public SimpleScore(string description, float value, int? cap) : base(ScoreKind.Addition, description, value, cap) {}

            /// <summary>
            /// Adds the value, rounded to an int, to the running total.
            /// </summary>
            public override int Apply(int scoreTotal) => scoreTotal + Mathf.RoundToInt(Value);
        }

        public class ScoreMultiplier : Score
        {
            public override string ValueText
            {
                get
                {
                    // Value 1.25 gives 125 and the text "x125%".
                    var percent = Mathf.RoundToInt(Value * 100);
                    return $"x{percent}%";
                }
            }
            public ScoreMultiplier(string description, float value) : base(ScoreKind.Multiplier, description, value, null) {}

            /// <summary>
            /// Scales the running total and rounds it, so total 5000 with value 1.5 becomes 7500.
            /// Its effect depends on the scores applied before it.
            /// </summary>
            public override int Apply(int scoreTotal) => Mathf.RoundToInt(scoreTotal * Value);
        }
        
        public abstract int Apply(int scoreTotal);
        public abstract string ValueText { get; }
    }
    
    public static class ScoreRanks
    {
        /// <summary>
        /// Matches the last row index of the standard pattern table and of the standard rank table
        /// in Scoring.
        /// </summary>
        public const int MaxRank = 9;
        
        private readonly static Dictionary<string, string[]> StarPatterns = new()
        {
            ["standard"] = new[]
            {
                "-----",
                "o----",
                "oo---",
                "ooo--",
                "oooo-",
                "ooooo",
                "ooXoo",
                "oXoXo",
                "oSSSo",
                "XXXXX"
            },
            ["campaign"] = new[]
            {
                "---",
                "o--",
                "oo-",
                "ooo",
                "oMo",
                "SNS"
            }
        };

        /// <summary>
        /// The mode must be a key of StarPatterns. A rank past the end of the table uses the last
        /// row, so campaign rank 7 shows "SNS".
        /// </summary>
        public static string StarPattern(int rank, string mode = "standard")
        {
            var stars = StarPatterns[mode];
            return stars[Math.Min(rank, stars.Length - 1)]; 
        }

        private readonly static Dictionary<char, string> StarSprites = new()
        {
            ['-'] = ":^star_empty:",
            ['o'] = ":^star:",
            ['X'] = ":^star_super:",
            ['S'] = ":^star_super:",
            ['M'] = "<size=160%>:star_super:</size>",
            ['N'] = "<size=160%>:star_super:</size>",
        };
        
        public static string SpriteString(int rank, bool skipEmpty = false, string mode = "standard")
        {
            // Example: standard rank 2 is "oo---", which gives two star sprites then three empty
            // ones; with skipEmpty only the two filled stars remain.
            return $"{string.Join("", StarPattern(rank, mode).Where(c => !skipEmpty || c != '-').Select(c => StarSprites[c]))}";
        }

        private readonly static Dictionary<char, (string, float)> Icons = new()
        {
            ['-'] = ("icon_star_empty", 1),
            ['o'] = ("icon_star_gold", 1),
            ['X'] = ("icon_star_plat", 1),
            ['S'] = ("icon_star_plat", 1),
            ['M'] = ("icon_star_plat", 1.3f),
            ['N'] = ("icon_star_plat", 1.3f),
        };

        public static IEnumerable<(string, float)> IconString(int rank, string mode = "standard")
        {
            // Returns one (icon name, scale) pair per pattern character; the 'M' and 'N'
            // characters get the larger 1.3 scale.
            return $"{StarPattern(rank, mode)}".Select(c => Icons[c]).ToArray();
        }
    }
}
