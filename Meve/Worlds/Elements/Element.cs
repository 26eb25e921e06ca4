namespace Meve.Worlds.Elements {

	using Meve.Worlds.Models;

	/// <summary>
	/// A model attached to a parent model: it joins the world with its parent and is discarded
	/// with it.
	/// </summary>
	public abstract class Element : Model {
		public Model Parent { get; internal set; }
	}

	public abstract class Element<TParent> : Element where TParent : class {
		public TParent ParentModel => Parent as TParent;
	}
}
