namespace Meve.Worlds.Persistence {

	using System.Collections.Generic;
	using Meve.Worlds.Models;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Models inside saved values are written as {"$ref": id} and read back as the model restored
	/// under that ID, else the model of the world with that ID, else null.
	/// </summary>
	internal class ModelReferences : IReferenceResolver {
		private readonly World _world;
		private readonly Dictionary<string, Model> _restored;

		public ModelReferences(World world, Dictionary<string, Model> restored = null) {
			_world = world;
			_restored = restored ?? new Dictionary<string, Model>();
		}

		public object ResolveReference(object context, string reference) {
			if (reference == null)
				return null;
			if (_restored.TryGetValue(reference, out var model))
				return model;
			return _world?.ByID<Model>(reference);
		}

		public string GetReference(object context, object value) => ((Model)value).ID ?? "";

		public bool IsReferenced(object context, object value) => value is Model;

		public void AddReference(object context, string reference, object value) { }
	}
}
