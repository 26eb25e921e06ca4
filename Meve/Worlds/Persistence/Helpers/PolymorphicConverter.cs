/*
 * Writes a value declared as T as an object: a "$type" property naming its runtime class, then
 * each readable, non-ignored member of its object contract through SavedValues with that member's
 * own converter. The name comes from the serializer's binder. Reading loads the whole object and
 * resolves the name through the same binder. It then builds the instance with
 * SavedValues.Construct and lets the serializer populate its members, so writer and reader must
 * share one binder for names to round-trip.
 */
namespace Meve.Worlds.Persistence.Helpers {

	using System;
	using Meve.Worlds.Persistence.Serializeds;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Values of T (an interface or base class) are written with their concrete type first
	/// ({"$type": name, ...members}) and read back as that type.
	/// </summary>
	public class PolymorphicConverter<T> : JsonConverter {

		public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var type = value.GetType();
			if (!(serializer.ContractResolver.ResolveContract(type) is JsonObjectContract contract))
				throw new PersistenceException($"{type.Name} cannot be written as a {typeof(T).Name}.");
			serializer.SerializationBinder.BindToName(type, out _, out var name);
			writer.WriteStartObject();
			writer.WritePropertyName(TypedSerializer.TypeKey);
			writer.WriteValue(name);
			foreach (var property in contract.Properties) {
				if (property.Ignored || !property.Readable)
					continue;
				writer.WritePropertyName(property.PropertyName);
				SavedValues.Write(writer, property.ValueProvider.GetValue(value), property.PropertyType, property.Converter, serializer);
			}
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.Null)
				return null;
			var obj = JObject.Load(reader);
			var name = (string)obj[TypedSerializer.TypeKey];
			// Without "$type" the requested type itself is built, so it must then be concrete or
			// the check below throws.
			var type = name != null ? serializer.SerializationBinder.BindToType(null, name) : objectType;
			if (!typeof(T).IsAssignableFrom(type) || !objectType.IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
				throw new PersistenceException($"Saved type '{name}' cannot be read as a {objectType.Name}.");
			var instance = SavedValues.Construct(type);
			// The name is removed so that Populate sees only member values.
			obj.Remove(TypedSerializer.TypeKey);
			using (var fields = obj.CreateReader())
				serializer.Populate(fields, instance);
			return instance;
		}
	}
}
