/*
 * Holds one ranked seed's data as Newtonsoft.Json deserializes it: the week, difficulty, seed
 * string, start and end times, perks, score buckets and current week, plus optional leaderboard
 * fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Slipways.Toplevel.Ranked.API
{
    [Serializable]
    public class SeedInfo
    {
        [JsonProperty] public int week;
        [JsonProperty] public int difficulty;
        [JsonProperty] public string seed;
        [JsonProperty] public DateTime starts;
        [JsonProperty] public DateTime ends;
        [JsonProperty] public string perks;
        [JsonProperty] public string special;
        [JsonProperty] public int current;
        [JsonProperty] public List<int> buckets;

        /// <summary>
        /// These three can stay null when the payload lacks them, and the highscore table and
        /// player result views check for null before using them.
        /// </summary>
        [JsonProperty] public int? topScore;
        [JsonProperty] public int? playerCount;
        [JsonProperty] public List<RankedHighscore> highscores;
    }
}
