namespace Meve.Worlds.Relations {

	/// <summary>
	/// How many models one side of a relation is meant to hold.
	/// </summary>
	public enum Arity {
		One,
		Many,
	}
}
