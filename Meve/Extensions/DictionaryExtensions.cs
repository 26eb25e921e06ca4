namespace Meve.Extensions {
	using System.Collections.Generic;

	public static class DictionaryExtensions {

		public static TValue GetOr<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key, TValue fallback = default) {
			return dict.TryGetValue(key, out var value) ? value : fallback;
		}

		public static TValue GetOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key) {
			return dict.TryGetValue(key, out var value) ? value : default;
		}

		/// <summary>The value under the key if it is a T; default when it is missing or of another type.</summary>
		public static T GetAsOrDefault<TKey, T>(this IDictionary<TKey, object> dict, TKey key) {
			return dict.TryGetValue(key, out var value) && value is T typed ? typed : default;
		}

		/// <summary>Copies every entry of the overrides into the dictionary, replacing values under the same keys.</summary>
		public static void OverrideWith<TKey, TValue>(this IDictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> overrides) {
			foreach (var pair in overrides) dict[pair.Key] = pair.Value;
		}

		/// <summary>A new dictionary with this one's entries, then the other's (which win on the same keys).</summary>
		public static Dictionary<TKey, TValue> MergedWith<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> other) {
			var merged = dict.MutableCopy();
			if (other != null) merged.OverrideWith(other);
			return merged;
		}

		public static Dictionary<TKey, TValue> MutableCopy<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict) {
			var copy = new Dictionary<TKey, TValue>();
			foreach (var pair in dict) copy[pair.Key] = pair.Value;
			return copy;
		}

		/// <summary>Values become keys and keys values (the last key wins where values repeat).</summary>
		public static Dictionary<TValue, TKey> Invert<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict) {
			var inverted = new Dictionary<TValue, TKey>();
			foreach (var pair in dict) inverted[pair.Value] = pair.Key;
			return inverted;
		}
	}

}
