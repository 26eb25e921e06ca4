namespace Meve.Worlds.Attributes {

	using System;

	/// <summary>
	/// When a model of the class joins a world, the view system spawns a view of the given type
	/// for it (as its main view unless isMainView is false, from prefabOverride when given); the
	/// view is discarded with the model. With spawnForExistingModels, a view system that starts on
	/// a world already holding such models spawns their views too. The other options are taken as
	/// the classes name them (fromPersistence, makeHeadless, autoSpawn, useRadius, once,
	/// indirectOnly, rigorous, selectable); nothing in their callers says what they change, so
	/// the view system spawns those views as any other.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class SpawnsView : Attribute {
		public Type ViewType { get; }
		// Settable as named arguments too: [SpawnsView(typeof(V), isMainView = false)].
		public bool isMainView;
		public string prefabOverride;
		public readonly bool spawnForExistingModels;

		public SpawnsView(Type viewType, bool isMainView = true, string prefabOverride = null, bool spawnForExistingModels = false,
			bool fromPersistence = false, bool makeHeadless = false, bool autoSpawn = false, bool useRadius = false, bool once = false,
			bool indirectOnly = false, bool rigorous = false, bool selectable = false) {
			ViewType = viewType;
			this.isMainView = isMainView;
			this.prefabOverride = prefabOverride;
			this.spawnForExistingModels = spawnForExistingModels;
		}
	}
}
