namespace Meve.Worlds.UI.Sources {

	/// <summary>
	/// A model or a live view that gets key events wherever the pointer is (see GlobalKeyHandlers).
	/// </summary>
	public interface IGlobalKeyHandler : IUIAware {
	}
}
