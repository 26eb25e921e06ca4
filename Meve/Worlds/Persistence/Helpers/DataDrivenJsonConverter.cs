namespace Meve.Worlds.Persistence.Helpers {

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using Dorsadex.DataDrivens;
	using Newtonsoft.Json;

	/// <summary>
	/// A data-driven kind (read from the game's data) is saved as a reference, "Type:ID", and read
	/// back as the kind of that ID in the data loaded now; as a dictionary key too.
	/// </summary>
	public class DataDrivenJsonConverter : JsonConverter {

		static DataDrivenJsonConverter() {
			// Dictionary keys go through the type's TypeConverter (a descriptor on the base class
			// stands for every kind).
			TypeDescriptor.AddAttributes(typeof(DataDriven), new TypeConverterAttribute(typeof(KeyConverter)));
		}

		public override bool CanConvert(Type objectType) => typeof(DataDriven).IsAssignableFrom(objectType);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
			writer.WriteValue(Reference((DataDriven)value));

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.Null)
				return null;
			if (reader.TokenType != JsonToken.String)
				throw new PersistenceException($"A {objectType.Name} is saved as a 'Type:ID' string, not {reader.TokenType}.");
			var kind = Resolve((string)reader.Value);
			if (!objectType.IsInstanceOfType(kind))
				throw new PersistenceException($"'{reader.Value}' is not a {objectType.Name}.");
			return kind;
		}

		private static string Reference(DataDriven kind) => DataDrivenSerialization.Serialize(kind.GetType(), kind.ID);

		private static object Resolve(string reference) {
			try {
				return DataDrivenSerialization.Deserialize<DataDriven>(reference)
					?? throw new PersistenceException($"No data-driven kind '{reference}'.");
			}
			catch (Exception e) when (e is InvalidOperationException || e is KeyNotFoundException) {
				throw new PersistenceException($"Cannot read the data-driven kind '{reference}': {e.Message}", e);
			}
		}

		private class KeyConverter : TypeConverter {
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
				Resolve((string)value);

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
				Reference((DataDriven)value);
		}
	}
}
