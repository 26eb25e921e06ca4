namespace Meve.Worlds.Attributes {

	using System;

	/// <summary>
	/// The view is made on a new, empty game object rather than from a prefab.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class NoPrefab : Attribute {
	}
}
