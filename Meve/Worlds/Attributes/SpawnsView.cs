namespace Meve.Worlds.Attributes {

	using System;

	/// <summary>
	/// When a model of the class joins a world, the view system spawns a view of the given type
	/// for it (as its main view unless isMainView is false, from prefabOverride when given); the
	/// view is discarded with the model.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class SpawnsView : Attribute {
		public Type ViewType { get; }
		// Settable as named arguments too: [SpawnsView(typeof(V), isMainView = false)].
		public bool isMainView;
		public string prefabOverride;

		public SpawnsView(Type viewType, bool isMainView = true, string prefabOverride = null) {
			ViewType = viewType;
			this.isMainView = isMainView;
			this.prefabOverride = prefabOverride;
		}
	}
}
