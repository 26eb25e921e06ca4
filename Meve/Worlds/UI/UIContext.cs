namespace Meve.Worlds.UI {

	/// <summary>
	/// Where a handler source stands in the delivery of an event: sources are asked in this order
	/// (sources of one context in the order they were added), so watchers come first, then the
	/// general sources such as key handlers and the gamepad stack, then what lies under the pointer,
	/// then the game's own handlers, and last the catch-all handlers of the UI (the map).
	/// </summary>
	public enum UIContext {
		EligibilityDetection,
		General,
		Default,
		InGame,
		Game,
		UI,
	}
}
