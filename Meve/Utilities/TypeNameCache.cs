namespace Meve.Utilities {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// Names the program's own types by the shortest dotted suffix of their full name that no other
	/// type shares ("Item" for "Game.Things.Item" while no other type is called "Item"), and finds a
	/// type back from any of its unique suffixes. Covers the loaded assemblies that are not .NET's own.
	/// </summary>
	public class TypeNameCache {

		private static TypeNameCache s_cache;
		private static int s_assemblyCount;

		private readonly Dictionary<string, Type> _typesBySuffix = new Dictionary<string, Type>();
		private readonly HashSet<string> _ambiguous = new HashSet<string>();
		private readonly Dictionary<Type, string> _shortestNames = new Dictionary<Type, string>();

		public static TypeNameCache Grab() {
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (s_cache == null || assemblies.Length != s_assemblyCount) {
				s_cache = new TypeNameCache(assemblies.Where(IsOwnCode));
				s_assemblyCount = assemblies.Length;
			}
			return s_cache;
		}

		private static bool IsOwnCode(Assembly assembly) {
			if (assembly.IsDynamic) return false;
			var name = assembly.GetName().Name ?? "";
			return !(name.StartsWith("System") || name.StartsWith("Microsoft") || name == "mscorlib" || name == "netstandard");
		}

		private TypeNameCache(IEnumerable<Assembly> assemblies) {
			foreach (var assembly in assemblies) {
				Type[] types;
				try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var type in types) {
					if (type.FullName == null) continue;
					foreach (var suffix in Suffixes(type)) {
						if (_ambiguous.Contains(suffix)) continue;
						if (_typesBySuffix.TryGetValue(suffix, out var other) && other != type) {
							_typesBySuffix.Remove(suffix);
							_ambiguous.Add(suffix);
						} else {
							_typesBySuffix[suffix] = type;
						}
					}
				}
			}
		}

		private static IEnumerable<string> Suffixes(Type type) {
			var parts = type.FullName.Replace('+', '.').Split('.');
			for (var i = parts.Length - 1; i >= 0; i--) {
				yield return string.Join(".", parts, i, parts.Length - i);
			}
		}

		public string ShortestNameFor(Type type) {
			if (!_shortestNames.TryGetValue(type, out var name)) {
				name = Suffixes(type).FirstOrDefault(s => _typesBySuffix.TryGetValue(s, out var t) && t == type) ?? type.FullName;
				_shortestNames[type] = name;
			}
			return name;
		}

		public Type TypeForName(string name) {
			return _typesBySuffix.TryGetValue(name, out var type) ? type : null;
		}
	}

}
