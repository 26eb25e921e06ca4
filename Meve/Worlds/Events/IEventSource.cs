namespace Meve.Worlds.Events {

	using System;

	/// <summary>
	/// Something events are triggered on. Its ID is unique in its world, so listeners can name a
	/// source by ID alone.
	/// </summary>
	public interface IEventSource {
		string ID { get; }

		IEventListener ListenTo<T>(Event<T> evt, Action<T> handler, IListenerOwner owner = null);
		IEventListener ListenTo<T>(Event<T> evt, Action handler, IListenerOwner owner = null);
	}
}
