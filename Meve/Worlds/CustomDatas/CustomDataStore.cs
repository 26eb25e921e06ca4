namespace Meve.Worlds.CustomDatas {

	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Free-form named values attached to a model or configuration, for scripts and rules that
	/// need to remember things the model's class does not know about.
	/// </summary>
	public class CustomDataStore {
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public IEnumerable<KeyValuePair<string, object>> AllValues => _values;

		public bool Has(string key) => _values.ContainsKey(key);

		public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

		public void Set(string key, object value) => _values[key] = value;

		public void Clear(string key) => _values.Remove(key);

		public void ClearAll() => _values.Clear();

		public T GetAs<T>(string key) {
			if (!_values.TryGetValue(key, out var value))
				throw new KeyNotFoundException($"No custom data '{key}'.");
			return Convert<T>(value);
		}

		public T GetAsOr<T>(string key, T defaultValue = default) =>
			_values.TryGetValue(key, out var value) ? Convert<T>(value) : defaultValue;

		public T GetAsOrDefault<T>(string key) => GetAsOr<T>(key);

		/// <summary>
		/// Adds to a counter (missing counts as 0) and gives its new value.
		/// </summary>
		public int Inc(string key, int amount = 1) {
			var value = GetAsOr(key, 0) + amount;
			_values[key] = value;
			return value;
		}

		public int Dec(string key, int amount = 1) => Inc(key, -amount);

		/// <summary>
		/// Numbers come back as the numeric type asked for, whatever type they were stored as
		/// (scripts and saved data give longs and doubles).
		/// </summary>
		private static T Convert<T>(object value) {
			if (value is T typed)
				return typed;
			if (value == null)
				return default;
			var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
				return (T)System.Convert.ChangeType(value, target);
			return (T)value;
		}
	}
}
