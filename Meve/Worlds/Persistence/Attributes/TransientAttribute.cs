namespace Meve.Worlds.Persistence.Attributes {

	using System;

	/// <summary>
	/// Marks a class of models that is never saved: its models (and their elements) are left out
	/// of every save.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TransientAttribute : Attribute { }
}
