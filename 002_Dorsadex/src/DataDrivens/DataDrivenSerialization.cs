/*
 * Turns a reference to a data-driven object into a 'TypeName:id' string and back. Serialize names
 * the type by the shortest name TypeNameCache gives for it; Deserialize reads a cache keyed by
 * that string, whose values are built by ResolveSerializedString. That method finds the type's
 * public static All member and looks the id up in it.
 */
namespace Dorsadex.DataDrivens {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	using UnityEngine;

	using Meve.Collections;
	using Meve.Utilities;

	/// <summary>
	/// Provides a method of serializing references to instances of data driven classes,
	/// such as 'DataDriven'. The serialized string can be parsed back into a reference
	/// by the 'DataDrivenSerialization' class.
	/// </summary>
	public static class DataDrivenSerialization {

		/// <summary>
		/// Drops all resolved objects so later calls resolve strings again; s_types is kept.
		/// </summary>
		public static void ClearCache() {
			s_instanceCache = new DefaultDict<string, object>(ResolveSerializedString);
		}

		public static string Serialize(Type owningType, string id) {
			if (s_types == null) s_types = TypeNameCache.Grab();
			return $"{s_types.ShortestNameFor(owningType)}:{id}";
		}

		public static T Deserialize<T>(string serializedString) where T : class {
			// s_types must be set before the cache lookup, since ResolveSerializedString reads it;
			// a resolved object of another type gives null through 'as'.
			if (s_types == null) s_types = TypeNameCache.Grab();
			return s_instanceCache[serializedString] as T;
		}

		private static TypeNameCache s_types = null;
		private static DefaultDict<string, object> s_instanceCache = new DefaultDict<string, object>(ResolveSerializedString);

		private static object ResolveSerializedString(string serializedString) {
			// Exactly one ':' is allowed: 'Unit:archer' gives type 'Unit' and id 'archer', while
			// an id holding ':' throws.
			var components = serializedString.Split(':');
			if (components.Length != 2) throw new InvalidOperationException($"Serialized string is not of the correct format: '{serializedString}'");
			var typeName = components[0];
			var id = components[1];

			var type = s_types.TypeForName(typeName);
			if (type == null) throw new InvalidOperationException($"Unknown type: {typeName}");

			// Both fields and properties are queried.
			object all;
			// FlattenHierarchy lets an All declared on a base type be found; a field wins over a
			// property of the same name.
			var allField = type.GetField("All", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			var allProperty = type.GetProperty("All", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if (allField != null) {
				all = allField.GetValue(null);
			} else if (allProperty != null) {
				all = allProperty.GetValue(null);
			} else {
				throw new InvalidOperationException($"Type {typeName} does not have an 'All' field or property, cannot deserialize.");
			}

			object item;
			try {
				if (all is IDataDrivenLookup lookup) {
					item = lookup.Get(id);
				} else if (all is IDictionary dict) {
					item = dict[id];
				} else {
					throw new InvalidOperationException($"The 'All' dictionary in type '{typeName}' is not of a supported type.");
				}
			} catch (KeyNotFoundException) {
				// Rethrows with the type name and id for context.
				throw new KeyNotFoundException($"Data driven type {typeName} doesn't have a value called '{id}'.");
			}

			return item;
		}
	}
}
