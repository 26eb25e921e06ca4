namespace Meve.Worlds.Events {

	/// <summary>
	/// A registered listener, as handed back by ListenTo; give it to EventSystem.RemoveListener to
	/// stop listening.
	/// </summary>
	public interface IEventListener {
	}
}
