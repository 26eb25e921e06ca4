namespace Meve.Worlds {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Events;
	using Meve.Worlds.Models;
	using Meve.Worlds.Services;

	/// <summary>
	/// Holds a scene's models (elements included) in the order they joined, finds them by type and
	/// by ID, and owns the scene's event system. The world and its event system are services of
	/// the registry it is made with.
	/// </summary>
	public class World {
		private readonly List<Model> _models = new List<Model>();
		private readonly Dictionary<string, Model> _byId = new Dictionary<string, Model>();
		private readonly Dictionary<Type, List<Model>> _byType = new Dictionary<Type, List<Model>>();
		// For each class of model, the lists in _byType it belongs in.
		private readonly Dictionary<Type, List<List<Model>>> _listsFor = new Dictionary<Type, List<List<Model>>>();
		private int _lastId;

		public ServiceRegistry Services { get; }
		public EventSystem EventSystem { get; }
		public bool IsRestoring { get; private set; }

		public World(ServiceRegistry services) {
			Services = services;
			EventSystem = new EventSystem();
			services.Register(this);
			services.Register(EventSystem);
		}

		/// <summary>
		/// Brings a model into the world with its elements; a discarded model comes back to life.
		/// </summary>
		public T Add<T>(T model) where T : IModel {
			var m = (Model)(object)model;
			if (m.ModelState == ModelState.Discarded)
				m.Enter(this, Model.Arrival.Revived);
			else if (m.ModelState == ModelState.AboutToExist)
				m.Enter(this, Model.Arrival.New);
			else
				throw new InvalidOperationException($"{m} is already in a world.");
			return model;
		}

		/// <summary>
		/// Brings back saved models, IDs kept: each runs OnRestore in place of OnCreate, and once all
		/// are in, OnWorldRestored.
		/// </summary>
		public void Restore(IEnumerable<IModel> models) {
			var restored = models.Cast<Model>().ToList();
			var firstNew = _models.Count;
			IsRestoring = true;
			try {
				// Each restored model and element is initialized before any is fully initialized, so
				// what a model's full initialization reaches (a related model) is already set up.
				foreach (var model in restored)
					model.Begin(this, Model.Arrival.Restored, true);
				foreach (var model in restored)
					model.Finish(this, Model.Arrival.Restored);
				// The restored models and the elements they brought, in the order they came in.
				foreach (var model in _models.Skip(firstNew).ToArray())
					if (!model.WasDiscarded)
						model.WorldRestored();
			}
			finally {
				IsRestoring = false;
			}
		}

		/// <summary>
		/// The one model of the type; anything else is an error.
		/// </summary>
		public T Only<T>() {
			var found = Of(typeof(T));
			if (found.Count != 1)
				throw new InvalidOperationException($"Expected exactly one {typeof(T).Name} in the world, found {found.Count}.");
			return (T)(object)found[0];
		}

		/// <summary>
		/// The first model of the type, or null when there is none.
		/// </summary>
		public T Any<T>() {
			var found = Of(typeof(T));
			return found.Count > 0 ? (T)(object)found[0] : default;
		}

		/// <summary>
		/// The first model of a type known only at run time, as T, or null.
		/// </summary>
		public T Any<T>(Type type) where T : class {
			var found = Of(type);
			return found.Count > 0 ? found[0] as T : null;
		}

		public IEnumerable<T> All<T>() => Of(typeof(T)).Cast<T>().ToArray();

		public IEnumerable<IModel> All() => _models.ToArray();

		public int Count<T>() => Of(typeof(T)).Count;

		public T ByID<T>(string id) where T : class =>
			_byId.TryGetValue(id, out var model) ? model as T : null;

		private List<Model> Of(Type type) {
			if (!_byType.TryGetValue(type, out var list)) {
				_byType[type] = list = _models.Where(type.IsInstanceOfType).ToList();
				_listsFor.Clear();
			}
			return list;
		}

		private List<List<Model>> ListsFor(Model model) {
			var type = model.GetType();
			if (!_listsFor.TryGetValue(type, out var lists))
				_listsFor[type] = lists = _byType.Where(kv => kv.Key.IsAssignableFrom(type)).Select(kv => kv.Value).ToList();
			return lists;
		}

		internal void Register(Model model) {
			if (model.ID == null)
				model.ID = $"{model.GetType().Name}#{++_lastId}";
			else
				NoteUsedId(model.ID);
			if (_byId.TryGetValue(model.ID, out var holder) && holder != model)
				throw new InvalidOperationException($"Two models with the ID '{model.ID}'.");
			_byId[model.ID] = model;
			_models.Add(model);
			foreach (var list in ListsFor(model))
				list.Add(model);
		}

		internal void Unregister(Model model) {
			_byId.Remove(model.ID);
			_models.Remove(model);
			foreach (var list in ListsFor(model))
				list.Remove(model);
		}

		/// <summary>
		/// Keeps new IDs clear of the restored ones.
		/// </summary>
		private void NoteUsedId(string id) {
			var hash = id.LastIndexOf('#');
			if (hash >= 0 && int.TryParse(id.Substring(hash + 1), out var number))
				_lastId = Math.Max(_lastId, number);
		}
	}
}
