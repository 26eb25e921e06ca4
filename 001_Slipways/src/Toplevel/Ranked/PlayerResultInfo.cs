/*
 * Combines a week's locally stored unconfirmed and official results with the player's place and
 * neighboring scores, which are fetched from the API when an official result exists. Score and
 * Rank read the official result, so they need HasOfficialResult to be true. The static helpers map
 * scores into 200-point buckets and turn a bucket histogram into a percentile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Slipways.Toplevel.Ranked.API;
using UnityEngine;

namespace Slipways.Toplevel.Ranked {
	public class PlayerResultInfo {
		public GameResult UnconfirmedResult { get; private set; }
		public GameResult OfficialResult { get; private set; }
		public int? Place { get; }
		public List<RankedHighscore> ScoresAround { get; }

		private PlayerResultInfo(GameResult unconfirmed, GameResult official, int? place,
			List<RankedHighscore> scoresAround) {
			UnconfirmedResult = unconfirmed;
			OfficialResult = official;
			Place = place;
			ScoresAround = scoresAround;
		}

		public static async Task<PlayerResultInfo> Fetch(APIService api, SeedInfo seedInfo) {
			GameResult officialResult = GameResult.LoadForRanked(seedInfo.week, seedInfo.difficulty, "official");
			GameResult unconfirmedResult = GameResult.LoadForRanked(seedInfo.week, seedInfo.difficulty, "unconfirmed");
			// Without an official result no network call is made, and place and nearby scores stay
			// null.
			if (officialResult == null) {
				return new PlayerResultInfo(unconfirmedResult, null, null, null);
			}

			var results = await api.LoadScoresAround(seedInfo, officialResult.score);
			return new PlayerResultInfo(
				unconfirmedResult,
				officialResult,
				results.place,
				results.results
			);
		}

		public bool HasOfficialResult => OfficialResult != null;
		public int Score => OfficialResult.score;

		public int Rank => OfficialResult.rank ?? 0;

		public static ( int, float ) BucketForScore(int score) {
			// A score of 450 gives 2.25, which is bucket 2 with part 0.25.
			int wholeBucket = Mathf.FloorToInt(score / 200f);
			float part = score / 200f - wholeBucket;
			return ( wholeBucket, part );
		}

		/// <summary>
		/// playerBuckets is a flat list of (bucket, player count) pairs. Players in lower buckets
		/// count fully, and the score's own bucket counts in proportion to part. For 450 and [0,10,
		/// 2,4, 3,6], 10 + floor(4·0.25) = 11 of 20 players are below, so it returns (45, 9): the
		/// percentage and the number of players not below. An empty list returns (0, 1).
		/// </summary>
		public static (float, int) CalculatePercentile(int score, List<int> playerBuckets) {
			(int wholeBucket, float bucketPart) = BucketForScore(score);
			int actualPart = 0;
			int fullCount = 0;
			for (int bucket = 0; bucket < playerBuckets.Count; bucket += 2) {
				int scoresInBucket = playerBuckets[bucket];
				int amountOfPlayers = playerBuckets[bucket + 1];
				if (scoresInBucket < wholeBucket)
					actualPart += amountOfPlayers;
				else if (scoresInBucket == wholeBucket) {
					actualPart += Mathf.FloorToInt(amountOfPlayers * bucketPart);
				}

				fullCount += amountOfPlayers;
			}

			if (fullCount <= 0) {
				return ( 0f, 1 );
			}

			return (100f - 100f * (( float ) actualPart / fullCount), fullCount - actualPart);
		}
	}
}
