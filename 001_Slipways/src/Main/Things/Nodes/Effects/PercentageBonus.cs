/*
 * Serializable node effect that adds a percentage to a named quantity. UpdateBonuses sums a node's
 * bonuses per key into the node's custom data under "percentage_bonuses", and GetBonus reads that
 * stored total back as a fraction. Reads therefore reflect the last update, not the live effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Newtonsoft.Json;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	[Serializable]
	public class PercentageBonus: INodeEffect
	{
		public const string TradeMultiplierP = "trade.multiplier";
		public const string SlipwayRangeP = "slipway.range";
		public const string SlipwayCostP = "slipway.cost";
		public const string SlipspaceOverloadP = "slipspace.overload.change";
		public const string StructureUpkeepP = "structure.upkeep";
		public const string AsteroidValueP = "asteroid.value";

		[JsonProperty]
		public string Key { get; private set; }
		[JsonProperty]
		public int Amount { get; private set; }
		[JsonProperty]
		public bool Hidden { get; private set; }

		private PercentageBonus () { }

		private PercentageBonus (string key, int amount, bool hidden = false) {
			Key = key;
			Amount = amount;
			Hidden = hidden;
		}

		public static PercentageBonus TradeIncome (int amount)  => new PercentageBonus (TradeMultiplierP, amount);
		public static PercentageBonus SlipwayRange (int amount) => new PercentageBonus (SlipwayRangeP, amount);
		public static PercentageBonus SlipwayCost (int amount) => new PercentageBonus (SlipwayCostP, amount);
		public static PercentageBonus SlipspaceOverload (int amount) => new PercentageBonus (SlipspaceOverloadP, amount);
		public static PercentageBonus StructureUpkeep (int amount, bool hidden = false) => new PercentageBonus (StructureUpkeepP, amount, hidden);
		public static PercentageBonus AsteroidValue (int amount) => new PercentageBonus (AsteroidValueP, amount, hidden: true);

		/// <summary>
		/// The format sections give explicit signs: 15 shows "+15%", -10 shows "-10%" and 0 shows
		/// "+0%". Hidden bonuses show no label.
		/// </summary>
		public string ShortText => Hidden ? null : $"{Amount:+#;-#;+0}%";
		public int EffectHash => $"{Key}/{Amount}".GetHashCode ();

		// Returns true if the stored bonuses changed.
		public static bool UpdateBonuses (INode node, IEnumerable <INodeEffect> cachedEffects) {
			var current = node.CustomData.GetAsOrDefault <Dictionary <string, int>> ("percentage_bonuses");
			var bonuses = cachedEffects.OfType <PercentageBonus> ().ToArray ();

			DefaultDict <string, int> totals = null;
			var changed = false;

			// Totals stay null when there are no bonuses, and the branches below read that as
			// nothing to store. For example, bonuses of +10 and +15 for one key total 25.
			if (bonuses.Length > 0) {
				totals = new DefaultDict <string, int> (0);

				foreach (var bonus in bonuses) {
					totals [bonus.Key] += bonus.Amount;
				}
			}

			if (current == null && totals != null) {
				node.CustomData.Set ("percentage_bonuses", new Dictionary <string, int> (totals));
				changed = true;
			} else if (current != null && totals == null) {
				node.CustomData.Clear ("percentage_bonuses");
				changed = true;
			} else if (current != null && totals != null) {
				// Both directions are compared. A stored key absent from the totals is compared
				// against the totals' default of 0, and a new key absent from the stored
				// dictionary counts as a change.
				changed = current.Keys.Any (k => current [k] != totals [k]);
				changed = changed || totals.Keys.Any (k => !current.ContainsKey (k) || current [k] != totals [k]);

				if (changed) {
					node.CustomData.Set ("percentage_bonuses", new Dictionary <string, int> (totals));
				}
			}

			return changed;
		}

		public static float GetBonus (INode node, string key) {
			var totals = node.CustomData.GetAsOrDefault <Dictionary <string, int>> ("percentage_bonuses");
			if (totals == null) {
				return 0;
			}

			// Converts a percent to a fraction; for example, a stored 25 returns 0.25. Missing
			// data or a missing key returns 0.
			return !totals.ContainsKey (key) ? 0 : totals [key] * .01f;
		}
	}
}
