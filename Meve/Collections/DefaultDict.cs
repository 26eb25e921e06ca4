namespace Meve.Collections {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A dictionary that makes the value of a missing key when it is read: from a default value, or
	/// from a factory given the key. The value made is stored. Reading through the dictionary
	/// interfaces makes it too.
	/// </summary>
	public class DefaultDict<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue> {

		private readonly Func<TKey, TValue> _factory;

		public DefaultDict(TValue defaultValue) {
			_factory = _ => defaultValue;
		}

		public DefaultDict(Func<TKey, TValue> factory) {
			_factory = factory;
		}

		public new TValue this[TKey key] {
			get {
				if (!TryGetValue(key, out var value)) {
					value = _factory(key);
					base[key] = value;
				}
				return value;
			}
			set => base[key] = value;
		}

		TValue IDictionary<TKey, TValue>.this[TKey key] {
			get => this[key];
			set => this[key] = value;
		}

		TValue IReadOnlyDictionary<TKey, TValue>.this[TKey key] => this[key];
	}

}
