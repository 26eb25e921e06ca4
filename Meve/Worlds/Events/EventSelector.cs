namespace Meve.Worlds.Events {

	using System;

	/// <summary>
	/// Picks event sources by what they are rather than by identity, for listeners that want an
	/// event from every source of a kind, present or future.
	/// </summary>
	public class EventSelector {
		private readonly Func<IEventSource, bool> _matches;

		private EventSelector(Func<IEventSource, bool> matches) {
			_matches = matches;
		}

		public bool Matches(IEventSource source) => _matches(source);

		public static EventSelector AllThings() => new EventSelector(_ => true);

		public static EventSelector ThingsOfType<T>() => new EventSelector(source => source is T);
	}
}
