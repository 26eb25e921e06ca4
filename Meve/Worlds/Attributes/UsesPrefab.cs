namespace Meve.Worlds.Attributes {

	using System;

	/// <summary>
	/// The prefab (a path under the engine's Resources) that a view is made from. A view with
	/// neither this nor NoPrefab is made from the prefab named after its class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class UsesPrefab : Attribute {
		public string Path { get; }

		public UsesPrefab(string path) {
			Path = path;
		}
	}
}
