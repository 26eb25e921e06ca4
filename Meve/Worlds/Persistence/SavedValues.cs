/*
 * Writes one member's value as JSON and reads it back: a model is written as a reference object,
 * and anything else goes to the member's converter or to the serializer with the declared type.
 * Reading first resolves reference objects through the serializer's reference resolver, then tries
 * the converter. Failing both, it refills an existing reference-type object in place after
 * emptying it, or else builds a new object from the token. ToToken reuses Write by collecting its
 * output in a JTokenWriter.
 */
namespace Meve.Worlds.Persistence {

	using System;
	using System.Collections;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using Meve.Worlds.Models;
	using Meve.Worlds.Persistence.Serializeds;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Writing and reading one saved member's value.
	/// </summary>
	internal static class SavedValues {

		/// <summary>
		/// Null is checked first, then models, so a model is always written as a reference and
		/// never reaches the converter; a converter that cannot write falls through to the
		/// serializer.
		/// </summary>
		public static void Write(JsonWriter writer, object value, Type declaredType, JsonConverter converter, JsonSerializer serializer) {
			if (value == null)
				writer.WriteNull();
			else if (value is Model model)
				TypedSerializer.Reference(model).WriteTo(writer);
			else if (converter != null && converter.CanWrite)
				converter.WriteJson(writer, value, serializer);
			else
				serializer.Serialize(writer, value, declaredType);
		}

		public static JToken ToToken(object value, Type declaredType, JsonConverter converter, JsonSerializer serializer) {
			using (var writer = new JTokenWriter()) {
				Write(writer, value, declaredType, converter, serializer);
				return writer.Token;
			}
		}

		/// <summary>
		/// An object or collection already in the member (made by the constructor) is emptied and
		/// filled, so what the constructor set up around it (a default dictionary's factory ...) stays.
		/// </summary>
		public static object Read(JToken token, Type declaredType, JsonConverter converter, object existing, JsonSerializer serializer) {
			// A reference object is resolved before the converter is consulted; null is passed as
			// the resolver's context.
			if (token is JObject reference && reference[TypedSerializer.RefKey] != null)
				return serializer.ReferenceResolver.ResolveReference(null, (string)reference[TypedSerializer.RefKey]);
			if (converter != null && converter.CanRead) {
				using (var reader = token.CreateReader()) {
					// A fresh reader sits before the token; one Read moves it onto the token's
					// first token for ReadJson.
					reader.Read();
					return converter.ReadJson(reader, declaredType, existing, serializer);
				}
			}
			// Only an array, or an object without "$type", refills the existing object; a typed
			// object goes to ToObject below.
			if (existing != null && !existing.GetType().IsValueType && !existing.GetType().IsArray
				&& (token is JArray || token is JObject obj && obj[TypedSerializer.TypeKey] == null)
				&& !(existing is string)) {
				Empty(existing);
				using (var reader = token.CreateReader())
					serializer.Populate(reader, existing);
				return existing;
			}
			return token.ToObject(declaredType, serializer);
		}

		private static void Empty(object collection) {
			// A fixed-size list skips this branch and falls to the dictionary and reflected-Clear
			// checks.
			if (collection is IList list && !list.IsFixedSize)
				list.Clear();
			else if (collection is IDictionary dictionary)
				dictionary.Clear();
			else if (collection is IEnumerable)
				collection.GetType().GetMethod("Clear", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)?.Invoke(collection, null);
		}

		/// <summary>
		/// A new object as its parameterless constructor (of any visibility) makes it, else one whose
		/// parameters are all optional, else without any constructor.
		/// </summary>
		public static object Construct(Type type) {
			if (type.IsAbstract || type.IsInterface)
				throw new PersistenceException($"Cannot make an object of the abstract type {type.Name}.");
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var constructor = type.GetConstructor(all, null, Type.EmptyTypes, null);
			if (constructor != null)
				return constructor.Invoke(null);
			// Among several qualifying constructors, the first one reflection returns is used; an
			// optional parameter without a default gets null.
			constructor = type.GetConstructors(all).FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
			if (constructor != null)
				return constructor.Invoke(constructor.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
			// No constructor runs here, so every field holds its default value.
			var made = RuntimeHelpers.GetUninitializedObject(type);
			(made as Model)?.PrepareUnconstructed();
			return made;
		}
	}
}
