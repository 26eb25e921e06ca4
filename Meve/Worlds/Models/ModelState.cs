namespace Meve.Worlds.Models {

	/// <summary>
	/// Where a model is in its life. A discarded model ranks lowest, below one that is not yet in a
	/// world, so "at most AboutToExist" means "not (or no longer) existing".
	/// </summary>
	public enum ModelState {
		Discarded,
		AboutToExist,
		Initializing,
		Existing,
		Discarding,
	}
}
