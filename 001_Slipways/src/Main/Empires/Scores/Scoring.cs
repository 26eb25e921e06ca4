/*
 * Holds an empire's scripted scoring rules and turns their combined output into a score and a
 * rank. GetTotals starts at 0 and passes the total through each rule's Score via Apply, in Order.
 * It then converts the total to a fractional rank using the mode's rank table, and the integer
 * part is the rank. Ranks is only chosen in OnInitialize, so the rank methods need initialization
 * to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using UnityEngine;


namespace Slipways.Main.Empires.Scores
{
    public class Scoring : Element<Empire>
    {
        [Saved]
        public string ScoringGameMode { get; private set; }
        
        /// <summary>
        /// Additions sort before multipliers because ScriptedScorer.Order adds 1000 to multipliers.
        /// </summary>
        public IEnumerable<ScriptedScorer> ScoringRules => Elements<ScriptedScorer>().OrderBy(s => s.Order);

        private Scoring() {}

        public Scoring(string gameMode)
        {
            // Any mode other than "campaign" falls back to "standard", which keeps the value a
            // valid ScoreRanks pattern key.
            ScoringGameMode = gameMode == "campaign" ? "campaign" : "standard";
        }

        /// <summary>
        /// Keys are ranks and minimum is the score each one needs; the minimums rise with the rank.
        /// </summary>
        private Dictionary<int, RankInfo> StandardRanks = new()
        {
            [0] = new() { minimum = 0, stringID = "rank.0"},
            [1] = new() { minimum = 2400, stringID = "rank.1" },
            [2] = new() { minimum = 4800, stringID = "rank.2" },
            [3] = new() { minimum = 7200, stringID = "rank.3" },
            [4] = new() { minimum = 9600, stringID = "rank.4" },
            [5] = new() { minimum = 12000, stringID = "rank.5" },
            [6] = new() { minimum = 16000, stringID = "rank.6" },
            [7] = new() { minimum = 20000, stringID = "rank.7" },
            [8] = new() { minimum = 24000, stringID = "rank.8" },
            [9] = new() { minimum = 30000, stringID = "rank.9" }
        };
        
        /// <summary>
        /// Campaign ranks reuse the standard rank name IDs for a subset of the ranks.
        /// </summary>
        private Dictionary<int, RankInfo> CampaignRanks = new()
        {
            [0] = new() { minimum = 0, stringID = "rank.1"},
            [1] = new() { minimum = 10, stringID = "rank.2" },
            [2] = new() { minimum = 15, stringID = "rank.3" },
            [3] = new() { minimum = 20, stringID = "rank.4" },
            [4] = new() { minimum = 23, stringID = "rank.6" },
            [5] = new() { minimum = 25, stringID = "rank.9" },
        };
        
        public IReadOnlyDictionary<int, RankInfo> Ranks { get; private set; }
        
        protected override void OnInitialize()
        {
            Ranks = ScoringGameMode == "campaign" ? CampaignRanks : StandardRanks;
        }

        public void AddRule(object pyObject)
        {
            AddElement(new ScriptedScorer(pyObject));
        }
        
        public (int, int) GetTotals(float fraction = 1f)
        {
            // A rule that returns null leaves the running total unchanged. Example: additions of
            // 3000 and 2000 followed by a 1.5 multiplier give 7500, which is rank 3.
            var totalScore = ScoringRules.Aggregate(0, (score, scorer) => scorer.GetScore(fraction)?.Apply(score) ?? score);
            
            var rank = Mathf.FloorToInt(FractionalRankAt(totalScore));
            
            return (totalScore, rank);
        }
        
        public int GetScore() => GetTotals().Item1;
        public int GetRank() => GetTotals().Item2;
        
        public int RankFor(int score)
        {
            var max = Ranks.Keys.Max(r => r);
            // Checks ranks 1 to max and keeps the last one reached; a score below rank 1 yields 0
            // through LastOrDefault. Example: 5000 in standard reaches 2400 and 4800, so it is
            // rank 2.
            return Enumerable.Range(1, max).LastOrDefault(r => score >= Ranks[r].minimum);
        }
            
        /// <summary>
        /// A rank that is not in the table gives 0.
        /// </summary>
        public int RankBreakpoint(int rank) => Ranks.ContainsKey(rank) ? Ranks[rank].minimum : 0;

        public float FractionalRankAt(int score)
        {
            var maxRank = Ranks.Keys.Max(r => r);
            var rank = RankFor(score);
            if (rank >= maxRank) return rank;
            var nextRank = rank + 1;
            // Example: 5000 lies between 4800 and 7200, so the fraction is 200/2400 and the result
            // is about 2.08. At the top rank the plain rank is returned.
            var fraction = Mathf.InverseLerp(RankBreakpoint(rank), RankBreakpoint(nextRank), score);
            return rank + fraction;
        }
        
        public (int? rank, int points) NextRank(int score)
        {
            var maxRank = Ranks.Keys.Max(r => r);
            // Score 5000 gives floor(3.08) = 3 with breakpoint 7200. From the top rank, next
            // exceeds the max and (null, -1) is returned.
            var next = Mathf.FloorToInt(FractionalRankAt(score) + 1);
            var breakpoint = RankBreakpoint(next);

            if (next > maxRank)
            {
                return (null, -1);
            }

            return (next, breakpoint);
        }

        public LocalizedString RankName(int rank)
        {
            // Throws through the dictionary lookup if rank is not a key.
            return Localization.LS(Ranks[rank].stringID);
        }

        public class RankInfo
        {
            public string stringID;
            public int minimum;
        }
    }
}
