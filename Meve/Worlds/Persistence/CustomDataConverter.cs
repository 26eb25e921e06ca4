/*
 * A Json.NET converter for CustomDataStore that writes each entry of AllValues as a property, with
 * its value passed through TypedSerializer. Reading fills the store it is given instead of making
 * a new one, so every holder of that store sees the loaded entries.
 */
namespace Meve.Worlds.Persistence {

	using System;
	using Meve.Worlds.CustomDatas;
	using Meve.Worlds.Persistence.Serializeds;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// A custom data store as an object of its typed values; reading fills the store already there.
	/// </summary>
	internal class CustomDataConverter : JsonConverter {
		private readonly TypedSerializer _typed;

		public CustomDataConverter(TypedSerializer typed) {
			_typed = typed;
		}

		public override bool CanConvert(Type objectType) => objectType == typeof(CustomDataStore);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var values = new JObject();
			foreach (var entry in ((CustomDataStore)value).AllValues)
				values[entry.Key] = _typed.SerializeValue(entry.Value, serializer);
			values.WriteTo(writer);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.Null)
				return existingValue;
			// Entries absent from the save are dropped: a store holding a and b, read from
			// {"a":5}, ends up holding only a, set from 5.
			var store = existingValue as CustomDataStore ?? new CustomDataStore();
			store.ClearAll();
			foreach (var entry in JObject.Load(reader))
				store.Set(entry.Key, _typed.DeserializeValue(entry.Value, serializer));
			return store;
		}
	}
}
