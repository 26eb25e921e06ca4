namespace Meve {

	using System.Collections.Generic;
	using Meve.Worlds.Properties;

	/// <summary>
	/// The program's named props, made and found by name.
	/// </summary>
	public static class Props {
		private static readonly Dictionary<string, Prop> s_props = new Dictionary<string, Prop>();

		public static Prop<T> Make<T>(string name, T baseValue) {
			var prop = new Prop<T>(name, baseValue);
			s_props[name] = prop;
			return prop;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a name never made (or discarded).
		/// </summary>
		public static Prop<T> ByName<T>(string name) {
			if (!s_props.TryGetValue(name, out var prop))
				throw new KeyNotFoundException($"No prop named '{name}'.");
			return (Prop<T>)prop;
		}

		public static bool Exists(string name) => s_props.ContainsKey(name);

		public static IEnumerable<Prop> All() => new List<Prop>(s_props.Values);

		public static void Discard(string name) => s_props.Remove(name);
	}
}
