/*
 * Builds the single shared Persister used for saving and restoring. It is configured with the
 * assemblies whose types may appear in saves, short aliases for list, vector, colour and
 * Python-dictionary types, and extra JSON converters. GetPersister creates it on the first call
 * and reuses it afterwards. PyDictConverter handles object-keyed dictionaries: it writes them as
 * JSON objects with stringified keys and reads them back into ShDict, handing each value to the
 * persister's TypedSerializer.
 */
using System;
using System.Collections.Generic;
using IronPython.Runtime;
using Meve.Worlds;
using Meve.Worlds.CustomDatas;
using Meve.Worlds.Persistence;
using Meve.Worlds.Persistence.Helpers;
using Meve.Worlds.Persistence.Serializeds;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Slipways.Main;
using Slipways.Main.Scripts.Compat;
using Slipways.Main.Things.Nodes.Qualities;
using UnityEngine;
using Dorsadex.DataDrivens;
using static Meve.Worlds.Persistence.Persister;

namespace Slipways.Toplevel.Persistent;

public static class PersistenceHelpers
{
	public const int SaveFileVersion = 3;

	public static Persister s_persister;

	public static Persister GetPersister()
	{
		// Built on the first call only; while s_persister is set, later calls don't read
		// GetSettings again.
		return s_persister ??= new Persister(GetSettings());
	}

	/// <summary>
	/// ShList and PythonList are both written as "list", but "list" is always read back as ShList,
	/// so a saved PythonList is restored as an ShList.
	/// </summary>
	public static Settings GetSettings() => new()
	{
		knownTypeAssemblies =
		{
			typeof(PythonList).Assembly,
			typeof(MainScene).Assembly,
			typeof(World).Assembly,
			typeof(float).Assembly,
			typeof(Vector2).Assembly
		},
		serializeAs =
		{
			[typeof(ShList)] = "list",
			[typeof(PythonList)] = "list"
		},
		deserializeAs =
		{
			["list"] = typeof(ShList)
		},
		wellKnownTypes =
		{
			["v2"] = typeof(Vector2),
			["v3"] = typeof(Vector3),
			["color"] = typeof(Color),
			["pydict"] = typeof(IDictionary<object, object>)
		},
		additionalConverters =
		{
			new DataDrivenJsonConverter(),
			new PolymorphicConverter<INodeEffect>(),
		},
		typeDependentConverters =
		{
			typed => new PyDictConverter(typed)
		}
	};
}

public class PyDictConverter : JsonConverter
{
	private TypedSerializer _typed;

	public PyDictConverter(TypedSerializer typed)
	{
		_typed = typed;
	}
	
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		var dict = (IDictionary<object, object>)value;
		var o = new JObject();
        foreach (KeyValuePair<object, object> entry in dict)
        {
            // Keys are stored by their ToString text, so two keys with the same text overwrite
            // each other in the JObject.
            o[entry.Key.ToString()] = _typed.SerializeValue(entry.Value, serializer);
        }
        o.WriteTo(writer);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		IDictionary<object, object> result = new ShDict();
		foreach (var entry in JObject.Load(reader))
		{
			var value = entry.Value;
			// JSON property names are strings, so every restored key is a string whatever its type
			// was when saved.
			result[entry.Key] = _typed.DeserializeValue(value, serializer);
		}
		return result;
	}

	public override bool CanConvert(Type objectType)
	{
		return typeof(IDictionary<object, object>).IsAssignableFrom(objectType);
	}
}
