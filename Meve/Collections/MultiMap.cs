namespace Meve.Collections {
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A dictionary from each key to a set of values. A key is present while it holds at least one
	/// value added through the map: removing its last value removes the key.
	/// </summary>
	public class MultiMap<TKey, TValue> : Dictionary<TKey, HashSet<TValue>> {

		public void Add(TKey key, TValue value) {
			if (!TryGetValue(key, out var values)) {
				values = new HashSet<TValue>();
				base[key] = values;
			}
			values.Add(value);
		}

		public void AddAll(TKey key, IEnumerable<TValue> values) {
			foreach (var value in values) Add(key, value);
		}

		public bool Remove(TKey key, TValue value) {
			if (!TryGetValue(key, out var values) || !values.Remove(value)) return false;
			if (values.Count == 0) Remove(key);
			return true;
		}

		public void RemoveAll(TKey key) {
			Remove(key);
		}

		/// <summary>The key's values; an empty set (not stored) when the key is missing.</summary>
		public HashSet<TValue> GetValues(TKey key) {
			return TryGetValue(key, out var values) ? values : new HashSet<TValue>();
		}

		/// <summary>The key's values; when the key is missing, an empty set (not stored) if a set is
		/// required, else null.</summary>
		public HashSet<TValue> GetValues(TKey key, bool required) {
			if (TryGetValue(key, out var values)) return values;
			return required ? new HashSet<TValue>() : null;
		}

		/// <summary>Every value under every key.</summary>
		public IEnumerable<TValue> InnerValues => Values.SelectMany(values => values);
	}

}
