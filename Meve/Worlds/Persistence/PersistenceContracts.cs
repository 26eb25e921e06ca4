namespace Meve.Worlds.Persistence {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Meve.Worlds.Models;
	using Meve.Worlds.Persistence.Attributes;
	using Meve.Worlds.Persistence.Serializeds;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Decides what of an object is written: a model, or any class with [Saved] (or [JsonProperty])
	/// members, by those members alone (fields and properties of any visibility, base classes
	/// included); the engine's
	/// value types (vectors, colours, rects ...) by their fields, never their computed properties;
	/// anything else as Newtonsoft does. Models met inside saved values are written as references.
	/// Values held as plain objects go through the TypedSerializer, so they come back as the type
	/// they were. A rich enum's value is written as its name and read back as the value of that name.
	/// </summary>
	internal class PersistenceContracts : DefaultContractResolver {
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private readonly JsonConverter _objectSlots;

		public PersistenceContracts(TypedSerializer typed) {
			_objectSlots = new ObjectSlotConverter(typed);
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType) {
			var contract = base.CreateObjectContract(objectType);
			if (typeof(Model).IsAssignableFrom(objectType))
				contract.IsReference = true;
			if (typeof(Meve.Enums.RichEnum).IsAssignableFrom(objectType))
				contract.Converter = new RichEnumNames();
			return contract;
		}

		protected override JsonArrayContract CreateArrayContract(Type objectType) {
			var contract = base.CreateArrayContract(objectType);
			if (contract.CollectionItemType == typeof(object))
				contract.ItemConverter = _objectSlots;
			return contract;
		}

		protected override JsonDictionaryContract CreateDictionaryContract(Type objectType) {
			var contract = base.CreateDictionaryContract(objectType);
			if (contract.DictionaryValueType == typeof(object))
				contract.ItemConverter = _objectSlots;
			return contract;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
			var property = base.CreateProperty(member, memberSerialization);
			if (property.PropertyType == typeof(object) && property.Converter == null)
				property.Converter = _objectSlots;
			return property;
		}

		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
			if (type.IsValueType && type.Namespace == "UnityEngine")
				return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Select(field => Writable(CreateProperty(field, MemberSerialization.Fields), field, field.Name))
					.ToList();
			var saved = SavedMembers(type).ToList();
			if (saved.Count == 0 && !typeof(Model).IsAssignableFrom(type))
				return base.CreateProperties(type, memberSerialization);
			var properties = new List<JsonProperty>();
			foreach (var (member, name) in saved) {
				var property = Writable(CreateProperty(member, MemberSerialization.Fields), member, name);
				if (properties.All(p => p.PropertyName != property.PropertyName))
					properties.Add(property);
			}
			return properties;
		}

		private static JsonProperty Writable(JsonProperty property, MemberInfo member, string name) {
			if (member.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == null)
				property.PropertyName = name;
			property.Readable = true;
			// A computed property marked [JsonProperty] is written only.
			property.Writable = !(member is PropertyInfo p) || p.GetSetMethod(true) != null;
			property.Ignored = false;
			// Reflection sets private setters and readonly fields alike.
			property.ValueProvider = new ReflectionValueProvider(member);
			return property;
		}

		/// <summary>
		/// The [Saved] and [JsonProperty] members, the class's own before its bases'; a saved
		/// property without a setter is reached through its backing field.
		/// </summary>
		private static IEnumerable<(MemberInfo member, string name)> SavedMembers(Type type) {
			for (var t = type; t != null && t != typeof(object); t = t.BaseType) {
				foreach (var member in t.GetMembers(Members)) {
					if (!member.IsDefined(typeof(SavedAttribute), true) && !member.IsDefined(typeof(JsonPropertyAttribute), true))
						continue;
					if (member is FieldInfo field) {
						yield return (field, field.Name);
					} else if (member is PropertyInfo property) {
						if (property.GetIndexParameters().Length > 0)
							continue;
						var backing = property.GetSetMethod(true) == null ? t.GetField($"<{property.Name}>k__BackingField", Members) : null;
						if (backing == null && property.GetSetMethod(true) == null && property.IsDefined(typeof(SavedAttribute), true))
							throw new PersistenceException($"{t.Name}.{property.Name} is [Saved] but has no setter and no backing field.");
						yield return (backing ?? (MemberInfo)property, property.Name);
					}
				}
			}
		}

		private class RichEnumNames : JsonConverter {
			public override bool CanConvert(Type objectType) => typeof(Meve.Enums.RichEnum).IsAssignableFrom(objectType);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
				writer.WriteValue(((Meve.Enums.RichEnum)value).EnumName);

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
				reader.TokenType == JsonToken.Null ? null : typeof(Meve.Enums.RichEnum).GetMethod(nameof(Meve.Enums.RichEnum.ValueByName))
					.MakeGenericMethod(objectType).Invoke(null, new object[] { (string)reader.Value });
		}

		/// <summary>
		/// Stands on every object-typed member, list item and dictionary value.
		/// </summary>
		private class ObjectSlotConverter : JsonConverter {
			private readonly TypedSerializer _typed;

			public ObjectSlotConverter(TypedSerializer typed) {
				_typed = typed;
			}

			public override bool CanConvert(Type objectType) => objectType == typeof(object);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
				_typed.SerializeValue(value, serializer).WriteTo(writer);

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
				_typed.DeserializeValue(Newtonsoft.Json.Linq.JToken.ReadFrom(reader), serializer);
		}
	}
}
