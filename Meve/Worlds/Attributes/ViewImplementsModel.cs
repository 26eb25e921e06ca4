namespace Meve.Worlds.Attributes {

	using System;

	/// <summary>
	/// Marks a view that carries the working of its model (the model reaches it through
	/// MainView), for readers of the code.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ViewImplementsModel : Attribute {
		public Type ModelType { get; }

		public ViewImplementsModel(Type modelType) {
			ModelType = modelType;
		}
	}
}
