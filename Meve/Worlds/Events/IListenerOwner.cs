namespace Meve.Worlds.Events {

	/// <summary>
	/// Something that owns listeners: they are dropped when it goes away.
	/// </summary>
	public interface IListenerOwner {
	}
}
