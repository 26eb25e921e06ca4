namespace Meve.Worlds.Persistence.Serializeds {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Models;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Writes a value held as a plain object so that it reads back as the same type: strings,
	/// booleans, longs, doubles and big integers as they are; a model as {"$ref": id}; an object as
	/// its JSON with "$type" first; anything else (a rich enum's value by its name, other numbers,
	/// enums, lists ...) as {"$type": name, "$value": json}.
	/// Converters that hold such values (Python dictionaries ...) are given one to use.
	/// </summary>
	public class TypedSerializer {
		internal const string TypeKey = "$type";
		internal const string ValueKey = "$value";
		internal const string RefKey = "$ref";

		private readonly TypeNames _names;

		internal TypedSerializer(TypeNames names) {
			_names = names;
		}

		public JToken SerializeValue(object value, JsonSerializer serializer) {
			switch (value) {
				case null:
					return JValue.CreateNull();
				case string _:
				case bool _:
				case long _:
				case double _:
					return new JValue(value);
				case System.Numerics.BigInteger big:
					// Read back as a long where it fits (scripts treat both as integers).
					return new JValue(big);
				case Model model:
					return Reference(model);
			}
			var name = _names.NameOf(value.GetType());
			// By its name, as the persistence writes it, without passing the serializer the value
			// again: it is already on the serializer's stack, which would take it for a loop.
			if (value is Meve.Enums.RichEnum rich)
				return new JObject { [TypeKey] = name, [ValueKey] = rich.EnumName };
			var token = JToken.FromObject(value, serializer);
			if (token is JObject obj && obj[TypeKey] == null && obj[RefKey] == null) {
				obj.AddFirst(new JProperty(TypeKey, name));
				return obj;
			}
			return new JObject { [TypeKey] = name, [ValueKey] = token };
		}

		public object DeserializeValue(JToken value, JsonSerializer serializer) {
			switch (value?.Type) {
				case null:
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.Integer:
				case JTokenType.Float:
				case JTokenType.String:
				case JTokenType.Boolean:
					return ((JValue)value).Value;
				case JTokenType.Array:
					// Written by hand or by another program: a list of whatever its items are.
					return value.Select(item => DeserializeValue(item, serializer)).ToList();
				case JTokenType.Object:
					var obj = (JObject)value;
					if (obj[RefKey] != null)
						return serializer.ReferenceResolver.ResolveReference(null, (string)obj[RefKey]);
					if (obj[TypeKey] == null)
						return obj.Properties().ToDictionary(p => p.Name, p => DeserializeValue(p.Value, serializer));
					var type = _names.TypeOf((string)obj[TypeKey]);
					if (obj.ContainsKey(ValueKey))
						return obj[ValueKey].ToObject(type, serializer);
					var fields = (JObject)obj.DeepClone();
					fields.Remove(TypeKey);
					return fields.ToObject(type, serializer);
				default:
					throw new PersistenceException($"Cannot read a value from {value.Type} '{value}'.");
			}
		}

		internal static JObject Reference(Model model) => new JObject { [RefKey] = model.ID };
	}
}
