namespace Meve.Worlds.Persistence {

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using Meve.Worlds.CustomDatas;
	using Meve.Worlds.Elements;
	using Meve.Worlds.Models;
	using Meve.Worlds.Persistence.Attributes;
	using Meve.Worlds.Persistence.Serializeds;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Turns models and plain data into JSON and back. A world (or some of its models with their
	/// elements) is written as {"models": {"data": {"Type:id": {saved members}}, "elements":
	/// {parent id: [element ids]}, "relations": {id: {"Type.Relation": [ids]}}}}, a whole scene's save
	/// with its "configuration" beside; models inside saved values are {"$ref": id}, values held as
	/// plain objects carry their type. Restoring makes the same models (types, IDs, saved values,
	/// elements, relations and custom data) and lets the world run their restore hooks.
	/// </summary>
	public class Persister {

		public class Settings {
			/// <summary>
			/// The assemblies whose types a save may name (and so make).
			/// </summary>
			public readonly List<Assembly> knownTypeAssemblies = new List<Assembly>();
			/// <summary>
			/// Names written for these types (one way: several types may share a name).
			/// </summary>
			public readonly Dictionary<Type, string> serializeAs = new Dictionary<Type, string>();
			/// <summary>
			/// The type each of these names is read as.
			/// </summary>
			public readonly Dictionary<string, Type> deserializeAs = new Dictionary<string, Type>();
			/// <summary>
			/// Short names both ways; an interface or abstract class here names all that implement it.
			/// </summary>
			public readonly Dictionary<string, Type> wellKnownTypes = new Dictionary<string, Type>();
			public readonly List<JsonConverter> additionalConverters = new List<JsonConverter>();
			/// <summary>
			/// Converters that write values of unknown type inside what they convert.
			/// </summary>
			public readonly List<Func<TypedSerializer, JsonConverter>> typeDependentConverters = new List<Func<TypedSerializer, JsonConverter>>();
		}

		private const string ConfigurationKey = "configuration";
		private const string ModelsKey = "models";
		private const string DataKey = "data";
		private const string ElementsKey = "elements";
		private const string RelationsKey = "relations";
		private const string CustomDataKey = "CustomData";

		private readonly TypeNames _names;
		private readonly TypedSerializer _typed;
		private readonly PersistenceContracts _contracts;
		private readonly List<JsonConverter> _converters;
		private readonly RelationFinder _relations;
		private readonly CustomDataConverter _customData;

		public Persister(Settings settings) {
			_names = new TypeNames(settings);
			_typed = new TypedSerializer(_names);
			_contracts = new PersistenceContracts(_typed);
			_relations = new RelationFinder(_names);
			_converters = new List<JsonConverter>(settings.additionalConverters);
			_converters.AddRange(settings.typeDependentConverters.Select(make => make(_typed)));
			_customData = new CustomDataConverter(_typed);
			_converters.Add(_customData);
		}

		#region Plain data

		public string Serialize(object value) {
			var writer = new StringWriter(CultureInfo.InvariantCulture);
			SaveCustomData(writer, value);
			return writer.ToString();
		}

		public T Parse<T>(string text) => LoadCustomData<T>(new StringReader(text ?? ""));

		public void SaveCustomData(TextWriter writer, object value) {
			Serializer(null).Serialize(writer, value);
			writer.Flush();
		}

		/// <summary>
		/// Empty input gives null (the type's default).
		/// </summary>
		public T LoadCustomData<T>(TextReader reader) {
			try {
				using (var json = Reader(reader)) {
					var result = Serializer(null).Deserialize<T>(json);
					EnsureEnd(json);
					return result;
				}
			}
			catch (JsonException e) {
				throw new PersistenceException($"Cannot read a {typeof(T).Name}: {e.Message}", e);
			}
		}

		#endregion

		#region Models

		/// <summary>
		/// Writes the given models with their elements.
		/// </summary>
		public void SaveSubtrees(World world, IEnumerable<IModel> roots, TextWriter writer) {
			Write(writer, new JObject { [ModelsKey] = ModelsSection(world, Subtrees(world, roots)) });
		}

		/// <summary>
		/// Brings the models written by SaveSubtrees into the world; gives them in the order saved.
		/// </summary>
		public IList<IModel> RestoreSubtreesInto(World world, TextReader reader) => RestoreWorld(world, ReadDocument(reader));

		public string StashObjects(World world, IEnumerable<IModel> models) {
			var writer = new StringWriter(CultureInfo.InvariantCulture);
			SaveSubtrees(world, models, writer);
			return writer.ToString();
		}

		public IList<IModel> UnstashInto(World world, string stored) => RestoreSubtreesInto(world, new StringReader(stored ?? ""));

		/// <summary>
		/// A scene's save: its configuration and every model of the world that is persisted.
		/// </summary>
		public void SaveWorld(World world, object configuration, TextWriter writer) {
			var roots = world.All().Where(m => !(m is Element));
			Write(writer, new JObject {
				[ConfigurationKey] = configuration == null ? JValue.CreateNull() : JToken.FromObject(configuration, Serializer(world)),
				[ModelsKey] = ModelsSection(world, Subtrees(world, roots)),
			});
		}

		/// <summary>
		/// Reads a save as JSON (for the scene to fix up before reading its parts).
		/// </summary>
		public JObject ReadDocument(TextReader reader) {
			try {
				using (var json = Reader(reader)) {
					var document = JObject.Load(json);
					EnsureEnd(json);
					return document;
				}
			}
			catch (JsonException e) {
				throw new PersistenceException($"The saved data is not readable: {e.Message}", e);
			}
		}

		public T ReadConfiguration<T>(JObject document) {
			var configuration = document[ConfigurationKey];
			if (configuration == null || configuration.Type == JTokenType.Null)
				return default;
			try {
				return configuration.ToObject<T>(Serializer(null));
			}
			catch (JsonException e) {
				throw new PersistenceException($"The saved configuration is not readable: {e.Message}", e);
			}
		}

		/// <summary>
		/// Brings the document's models into the world (IDs kept where free); the world runs
		/// OnRestore in place of OnCreate, then OnWorldRestored. Gives them in the order saved.
		/// </summary>
		public IList<IModel> RestoreWorld(World world, JObject document) {
			if (!(document[ModelsKey] is JObject models) || !(models[DataKey] is JObject data))
				throw new PersistenceException("The saved data holds no models.");
			var restored = new Dictionary<string, Model>();
			var order = new List<(string id, Model model, JObject entry)>();
			try {
				var serializer = Serializer(world, restored);
				foreach (var saved in data.Properties()) {
					var colon = saved.Name.IndexOf(':');
					if (colon < 0 || !(saved.Value is JObject entry))
						throw new PersistenceException($"'{saved.Name}' is not a saved model (Type:id with its members).");
					var type = _names.TypeOf(saved.Name.Substring(0, colon));
					if (!typeof(Model).IsAssignableFrom(type))
						throw new PersistenceException($"{type.Name} is not a model.");
					var id = saved.Name.Substring(colon + 1);
					if (restored.ContainsKey(id))
						throw new PersistenceException($"Two saved models with the ID '{id}'.");
					var model = (Model)SavedValues.Construct(type);
					// Elements made by the constructor come from the save instead (transient ones stay).
					foreach (var fromConstructor in model.Elements<Element>())
						if (IsPersisted(fromConstructor))
							model.RemoveElement(fromConstructor);
					restored[id] = model;
					order.Add((id, model, entry));
				}
				foreach (var (_, model, entry) in order)
					Fill(model, entry, serializer);
				if (models[ElementsKey] is JObject elements)
					foreach (var parent in elements.Properties())
						foreach (var child in parent.Value)
							Attach(world, restored, parent.Name, (string)child);
				if (models[RelationsKey] is JObject relations)
					foreach (var owner in relations.Properties())
						foreach (var list in ((JObject)owner.Value).Properties())
							Link(restored, owner.Name, list.Name, list.Value);
				foreach (var (id, model, _) in order)
					model.ID = world.ByID<Model>(id) == null ? id : null;
			}
			catch (Exception e) when (e is JsonException || e is InvalidCastException || e is ArgumentException || e is FormatException) {
				throw new PersistenceException($"The saved models are not readable: {e.Message}", e);
			}
			// Elements come in with their parents; an element whose parent is missing stays out.
			var made = order.Select(o => o.model).ToList();
			world.Restore(made.Where(m => !(m is Element)));
			return made.Where(m => m.World == world).Cast<IModel>().ToList();
		}

		#endregion

		#region Writing models

		private static bool IsPersisted(Model model) =>
			!model.WasDiscarded
			&& !model.GetType().IsDefined(typeof(TransientAttribute), true)
			&& model.ShouldBePersisted();

		/// <summary>
		/// The persisted models under the roots (an element only with its parent), in world order.
		/// </summary>
		private static List<Model> Subtrees(World world, IEnumerable<IModel> roots) {
			var chosen = new HashSet<Model>();
			void Take(Model model) {
				if (!IsPersisted(model) || !chosen.Add(model))
					return;
				foreach (var element in model.Elements<Element>())
					Take(element);
			}
			foreach (var root in roots)
				Take((Model)root);
			var inWorld = world.All().Cast<Model>().Where(chosen.Contains).ToList();
			return inWorld.Concat(chosen.Except(inWorld)).ToList();
		}

		private JObject ModelsSection(World world, List<Model> models) {
			var serializer = Serializer(world);
			var saved = new HashSet<Model>(models);
			var data = new JObject();
			var elements = new JObject();
			var relations = new JObject();
			foreach (var model in models) {
				data[$"{_names.NameOf(model.GetType())}:{model.ID}"] = Entry(model, serializer);
				var children = model.Elements<Element>().Where(saved.Contains).Select(e => e.ID).ToArray();
				if (children.Length > 0)
					elements[model.ID] = new JArray(children);
				var lists = new JObject();
				foreach (var relation in model.RelationLists) {
					var related = ((System.Collections.IEnumerable)relation.Value).Cast<Model>().Where(saved.Contains).Select(m => m.ID).ToArray();
					if (related.Length > 0)
						lists[_relations.KeyOf(relation.Key)] = new JArray(related);
				}
				if (lists.Count > 0)
					relations[model.ID] = lists;
			}
			var section = new JObject { [DataKey] = data };
			if (elements.Count > 0)
				section[ElementsKey] = elements;
			if (relations.Count > 0)
				section[RelationsKey] = relations;
			return section;
		}

		private JObject Entry(Model model, JsonSerializer serializer) {
			var entry = new JObject();
			foreach (var property in Contract(model).Properties) {
				var value = property.ValueProvider.GetValue(model);
				entry[property.PropertyName] = SavedValues.ToToken(value, property.PropertyType, property.Converter, serializer);
			}
			if (model.CustomData.AllValues.Any())
				entry[CustomDataKey] = JToken.FromObject(model.CustomData, serializer);
			return entry;
		}

		#endregion

		#region Reading models

		private void Fill(Model model, JObject entry, JsonSerializer serializer) {
			foreach (var property in Contract(model).Properties) {
				if (!property.Writable || !entry.TryGetValue(property.PropertyName, out var token))
					continue;
				var existing = property.ValueProvider.GetValue(model);
				property.ValueProvider.SetValue(model, SavedValues.Read(token, property.PropertyType, property.Converter, existing, serializer));
			}
			if (entry.TryGetValue(CustomDataKey, out var custom))
				SavedValues.Read(custom, typeof(CustomDataStore), _customData, model.CustomData, serializer);
		}

		private static void Attach(World world, Dictionary<string, Model> restored, string parentId, string childId) {
			if (!restored.TryGetValue(childId, out var child) || !(child is Element element))
				throw new PersistenceException($"'{childId}' is not a saved element.");
			var parent = restored.TryGetValue(parentId, out var p) ? p : world.ByID<Model>(parentId);
			parent?.AddElement(element);
		}

		private void Link(Dictionary<string, Model> restored, string ownerId, string relationKey, JToken relatedIds) {
			if (!restored.TryGetValue(ownerId, out var owner))
				throw new PersistenceException($"Relations saved for '{ownerId}', which is not a saved model.");
			var list = owner.ListFor(_relations.Find(relationKey));
			foreach (var id in relatedIds)
				if (restored.TryGetValue((string)id, out var other))
					list.Link(other);
		}

		#endregion

		private JsonObjectContract Contract(Model model) =>
			(JsonObjectContract)_contracts.ResolveContract(model.GetType());

		private JsonSerializer Serializer(World world, Dictionary<string, Model> restored = null) {
			var serializer = new JsonSerializer {
				ContractResolver = _contracts,
				SerializationBinder = _names,
				TypeNameHandling = TypeNameHandling.Auto,
				ReferenceResolver = new ModelReferences(world, restored),
				DateParseHandling = DateParseHandling.None,
				Culture = CultureInfo.InvariantCulture,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			};
			foreach (var converter in _converters)
				serializer.Converters.Add(converter);
			return serializer;
		}

		private static JsonTextReader Reader(TextReader reader) =>
			new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None, CloseInput = false };

		/// <summary>
		/// Text after the JSON value means the input is not what was saved.
		/// </summary>
		private static void EnsureEnd(JsonReader json) {
			while (json.Read())
				if (json.TokenType != JsonToken.Comment)
					throw new PersistenceException($"Unexpected {json.TokenType} after the saved data.");
		}

		private void Write(TextWriter writer, JObject document) {
			using (var json = new JsonTextWriter(writer) { CloseOutput = false, Culture = CultureInfo.InvariantCulture })
				document.WriteTo(json);
			writer.Flush();
		}
	}
}
