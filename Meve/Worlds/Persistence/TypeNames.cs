/*
 * Builds, once in the constructor, a map from every dotted suffix of every type in the known
 * assemblies to that type. NameOf and TypeOf then answer from caches guarded by one lock. That
 * lock is re-entered when a name is built or read recursively for array elements and generic
 * arguments, which C#'s lock allows on the same thread. As an ISerializationBinder it gives
 * Json.NET these names with no assembly name, so saves carry only the short names.
 */
namespace Meve.Worlds.Persistence {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Names types in saves and finds them back: the settings' names first, then the shortest dotted
	/// suffix of the full name that no other type of the known assemblies shares ("Planet" for
	/// "Game.Things.Planet"); constructed generics as "List`1[Int32]", arrays as "Int32[]". Only
	/// types of the known assemblies are read back (generic definitions may come from anywhere),
	/// so a save cannot make the program build arbitrary types.
	/// </summary>
	internal class TypeNames : ISerializationBinder {
		private readonly Persister.Settings _settings;
		private readonly HashSet<Assembly> _known;
		/// <summary>
		/// Holds suffixes owned by exactly one type; _ambiguous keeps those found on two types, so
		/// a third type cannot claim them later. With "A.Planet" and "B.Planet", "Planet" becomes
		/// ambiguous while "A.Planet" and "B.Planet" stay unique.
		/// </summary>
		private readonly Dictionary<string, Type> _bySuffix = new Dictionary<string, Type>();
		private readonly HashSet<string> _ambiguous = new HashSet<string>();
		private readonly Dictionary<Type, string> _names = new Dictionary<Type, string>();
		private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
		private readonly object _lock = new object();

		public TypeNames(Persister.Settings settings) {
			_settings = settings;
			_known = new HashSet<Assembly>(settings.knownTypeAssemblies);
			foreach (var assembly in _known) {
				Type[] types;
				// Keeps the types that did load when some of an assembly's types fail to.
				try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var type in types) {
					if (type.FullName == null)
						continue;
					foreach (var suffix in Suffixes(type)) {
						if (_ambiguous.Contains(suffix))
							continue;
						if (_bySuffix.TryGetValue(suffix, out var other) && other != type) {
							_bySuffix.Remove(suffix);
							_ambiguous.Add(suffix);
						} else {
							_bySuffix[suffix] = type;
						}
					}
				}
			}
		}

		public string NameOf(Type type) {
			lock (_lock) {
				if (!_names.TryGetValue(type, out var name))
					_names[type] = name = MakeName(type);
				return name;
			}
		}

		public Type TypeOf(string name) {
			lock (_lock) {
				// The cache key is the untrimmed name; a name that cannot be resolved throws on
				// every call and is never cached.
				if (!_types.TryGetValue(name, out var type))
					_types[name] = type = FindType(name.Trim());
				return type;
			}
		}

		void ISerializationBinder.BindToName(Type serializedType, out string assemblyName, out string typeName) {
			assemblyName = null;
			typeName = NameOf(serializedType);
		}

		Type ISerializationBinder.BindToType(string assemblyName, string typeName) => TypeOf(typeName);

		private string MakeName(Type type) {
			if (_settings.serializeAs.TryGetValue(type, out var name))
				return name;
			foreach (var known in _settings.wellKnownTypes)
				if (known.Value == type)
					return known.Key;
			// A well-known interface or abstract class names whatever implements it.
			foreach (var known in _settings.wellKnownTypes)
				if ((known.Value.IsInterface || known.Value.IsAbstract) && known.Value.IsAssignableFrom(type))
					return known.Key;
			// Arrays and constructed generics are named from their parts, each through NameOf, so
			// a list of Planet gets the list definition's name followed by "[Planet]".
			if (type.IsArray)
				return NameOf(type.GetElementType()) + "[]";
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
				return NameOf(type.GetGenericTypeDefinition()) + "[" + string.Join(",", type.GetGenericArguments().Select(NameOf)) + "]";
			// Suffixes come shortest first, so the shortest unique one wins; a type from outside
			// the known assemblies has none and keeps its FullName.
			return Suffixes(type).FirstOrDefault(s => _bySuffix.TryGetValue(s, out var t) && t == type) ?? type.FullName;
		}

		private Type FindType(string name) {
			if (_settings.deserializeAs.TryGetValue(name, out var type) || _settings.wellKnownTypes.TryGetValue(name, out type))
				return type;
			// "Planet[][]" loses one "[]" per call: its element is "Planet[]", whose element is
			// "Planet".
			if (name.EndsWith("[]"))
				return TypeOf(name.Substring(0, name.Length - 2)).MakeArrayType();
			// "Dictionary`2[String,List`1[Int32]]" splits at the first '[' into the definition
			// "Dictionary`2" and the arguments "String" and "List`1[Int32]", each read back
			// through TypeOf.
			if (name.EndsWith("]")) {
				var open = name.IndexOf('[');
				var definition = TypeOf(name.Substring(0, open));
				var arguments = SplitArguments(name.Substring(open + 1, name.Length - open - 2)).Select(TypeOf).ToArray();
				if (!definition.IsGenericTypeDefinition || definition.GetGenericArguments().Length != arguments.Length)
					throw new PersistenceException($"'{name}' is not a type that can be read.");
				return definition.MakeGenericType(arguments);
			}
			if (_bySuffix.TryGetValue(name, out type))
				return type;
			foreach (var assembly in _known) {
				type = assembly.GetType(name);
				if (type != null)
					return type;
			}
			// Generic collections of the runtime's other assemblies (HashSet ...), with known arguments.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				type = assembly.GetType(name);
				if (type != null && type.IsGenericTypeDefinition)
					return type;
			}
			throw new PersistenceException($"Unknown type '{name}' in saved data.");
		}

		/// <summary>
		/// Splits only at commas outside brackets: depth counts open '[', so the commas of a nested
		/// argument list stay inside that argument.
		/// </summary>
		private static IEnumerable<string> SplitArguments(string arguments) {
			var depth = 0;
			var start = 0;
			for (var i = 0; i < arguments.Length; i++) {
				if (arguments[i] == '[') depth++;
				else if (arguments[i] == ']') depth--;
				else if (arguments[i] == ',' && depth == 0) {
					yield return arguments.Substring(start, i - start);
					start = i + 1;
				}
			}
			yield return arguments.Substring(start);
		}

		private static IEnumerable<string> Suffixes(Type type) {
			// The '+' of a nested type becomes a dot, so "Game.World+Cell" yields "Cell", then
			// "World.Cell", then "Game.World.Cell".
			var parts = type.FullName.Replace('+', '.').Split('.');
			for (var i = parts.Length - 1; i >= 0; i--)
				yield return string.Join(".", parts, i, parts.Length - i);
		}
	}
}
