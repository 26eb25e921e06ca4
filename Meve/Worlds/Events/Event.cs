namespace Meve.Worlds.Events {

	/// <summary>
	/// Names one kind of event carrying a payload of type T. Events are told apart by identity, so
	/// a listener and a trigger meet only on the same Event object.
	/// </summary>
	public class Event<T> {
		public string Name { get; }

		public Event(string name) {
			Name = name;
		}

		public override string ToString() => Name;
	}
}
