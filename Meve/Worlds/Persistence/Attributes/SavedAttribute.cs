namespace Meve.Worlds.Persistence.Attributes {

	using System;

	/// <summary>
	/// Marks a field or property (of any visibility) whose value is saved with its model, or with
	/// any object whose class has saved members; a class with none is saved by its public members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SavedAttribute : Attribute { }
}
