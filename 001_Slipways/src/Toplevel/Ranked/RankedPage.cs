/*
 * Loads everything one ranked screen shows: the seed info for a chosen or the active week, with
 * its total player count added, and the player's results for that week. If a stored unconfirmed
 * result still needs submitting, it is submitted and the results are fetched again, so the page
 * reflects the server's answer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Slipways.General;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Ranked.API;
using UnityEngine;

namespace Slipways.Toplevel.Ranked {
	public class RankedPage {
		public SeedInfo SeedInfo { get; }
		public PlayerResultInfo PlayerInfo { get; }

		private RankedPage(SeedInfo seedInfo, PlayerResultInfo playerInfo) {
			SeedInfo = seedInfo;
			PlayerInfo = playerInfo;
		}

		public static async Task<RankedPage> FetchAllInformation(APIService api, int? weekNumber, string difficulty) {
			var seed = weekNumber is { } w
				? await api.LoadRankedWeek(w, difficulty)
				: await api.LoadActiveRankedWeek(difficulty);
			seed = AugmentSeedInfo(seed);

			var info = await PlayerResultInfo.Fetch(api, seed);
			if (info.UnconfirmedResult != null && info.UnconfirmedResult.ShouldBeSubmitted()) {
				await api.SubmitRankedResult(info.UnconfirmedResult);
				info = await PlayerResultInfo.Fetch(api, seed);
			}

			return new RankedPage(seed, info);
		}

		private static SeedInfo AugmentSeedInfo(SeedInfo seed) {
			var buckets = seed.buckets.ToList();
			var amount = 0;
			// Buckets are stored as (bucket, count) pairs, so only odd indices hold player counts;
			// [0,10, 2,4] gives 14.
			for (int i = 1; i < buckets.Count; i += 2) {
				amount += buckets[i];
			}

			seed.playerCount = amount;
			return seed;
		}
	}
}
