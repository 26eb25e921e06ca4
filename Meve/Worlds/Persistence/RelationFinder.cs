/*
 * Turns a Relation into a save key made from its declaring type's save name (from TypeNames) and
 * its Name. It turns such a key back into the same Relation instance by reflecting over that
 * type's static members. Results are cached per key under a lock, so reflection runs once per key
 * and repeated finds return the identical object.
 */
namespace Meve.Worlds.Persistence {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using Meve.Worlds.Relations;

	/// <summary>
	/// Names a relation in saves as "DeclaringType.Name" and finds it back among the static fields
	/// and properties (relations or relation pairs) of its declaring type.
	/// </summary>
	internal class RelationFinder {
		private const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		private readonly TypeNames _names;
		private readonly Dictionary<string, Relation> _found = new Dictionary<string, Relation>();

		public RelationFinder(TypeNames names) {
			_names = names;
		}

		public string KeyOf(Relation relation) => $"{_names.NameOf(relation.DeclaringType)}.{relation.Name}";

		public Relation Find(string key) {
			lock (_found) {
				if (_found.TryGetValue(key, out var relation))
					return relation;
				// The last dot separates, so a dotted type name stays whole:
				// "Game.Things.Planet.Orbits" gives type "Game.Things.Planet" and relation
				// "Orbits".
				var dot = key.LastIndexOf('.');
				if (dot < 0)
					throw new PersistenceException($"'{key}' does not name a relation.");
				var type = _names.TypeOf(key.Substring(0, dot));
				var name = key.Substring(dot + 1);
				// Runs the type's static initializer first, so its static relation fields already
				// hold their values when read below.
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				relation = Declared(type).FirstOrDefault(r => r.Name == name && r.DeclaringType == type)
					?? throw new PersistenceException($"No relation '{name}' declared in {type.Name}.");
				return _found[key] = relation;
			}
		}

		/// <summary>
		/// Reads every static field and every property without index parameters, since
		/// GetValue(null) cannot supply an index. It yields plain relations and both directions of
		/// each RelationPair. Find's DeclaringType check then keeps out relations that these
		/// members only reference from other types.
		/// </summary>
		private static IEnumerable<Relation> Declared(Type type) {
			var values = type.GetFields(Statics).Select(f => f.GetValue(null))
				.Concat(type.GetProperties(Statics).Where(p => p.GetIndexParameters().Length == 0).Select(p => p.GetValue(null)));
			foreach (var value in values) {
				if (value is Relation relation) {
					yield return relation;
				} else if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(RelationPair<,>)) {
					yield return (Relation)value.GetType().GetProperty(nameof(RelationPair<object, object>.LeftToRight)).GetValue(value);
					yield return (Relation)value.GetType().GetProperty(nameof(RelationPair<object, object>.RightToLeft)).GetValue(value);
				}
			}
		}
	}
}
