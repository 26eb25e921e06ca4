/*
 * Serializable node effect that adds a whole number to a value named by a key, with factories for
 * three keys. EffectHash combines key and amount, so equal bonuses hash alike.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	[Serializable]
	public class IntBonus: INodeEffect
	{
		public const string SuccessfulImport = "successful.import";
		public const string SuccessfulExport = "successful.export";
		public const string ProsperousTrade = "prosperous.import_export";

		[JsonProperty]
		public string Key { get; private set; }
		[JsonProperty]
		public int Amount { get; private set; }

		private IntBonus () { }

		private IntBonus (string key, int amount) {
			Key = key;
			Amount = amount;
		}

		public static IntBonus ImportsForSuccessful (int change) => new IntBonus (SuccessfulImport, change);
		public static IntBonus ExportsForSuccessful (int change) => new IntBonus (SuccessfulExport, change);
		public static IntBonus TradeRoutesForProsperous (int change) => new IntBonus (ProsperousTrade, change);

		public static int AdjustForNode (string key, int originalValue, INode node) {
			var valueAfter = originalValue;

			// Sums every matching bonus among the node's cached effects. For example, an original
			// of 2 with bonuses of +1 and +2 for the same key gives 5. If the cached effects are
			// null, the value is returned unchanged.
			foreach (var bonus in node.GetCachedEffects ()?.OfType<IntBonus> () ?? Enumerable.Empty <IntBonus> ()) {
				if (bonus.Key == key) {
					valueAfter += bonus.Amount;
				}
			}

			return valueAfter;
		}

		public string ShortText => null;
		public int EffectHash => $"{Key}/{Amount}".GetHashCode ();
	}
}
