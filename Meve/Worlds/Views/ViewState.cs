namespace Meve.Worlds.Views {

	/// <summary>
	/// Where a view is in its life, in order: comparisons like "at least Discarding" hold.
	/// </summary>
	public enum ViewState {
		/// <summary>Made, not yet mounted.</summary>
		Mounting,
		/// <summary>Bound and mounted (or bound without mounting): live.</summary>
		Active,
		/// <summary>Discard started; waiting for what OnDiscard returned.</summary>
		Discarding,
		/// <summary>Discard finished; the object goes at the frame's end.</summary>
		Discarded,
		/// <summary>The object is gone.</summary>
		Destroyed,
	}
}
