namespace Meve.Worlds.Events {

	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Delivers events from their sources to listeners. A listener names its source by ID or picks
	/// sources with a selector; listeners run by priority (higher first), then in the order they
	/// started listening. A listener goes away when removed, when its owner is forgotten, or when
	/// its source is forgotten.
	/// </summary>
	public class EventSystem {
		public const int DefaultPriority = 500;

		private readonly Dictionary<(object evt, string sourceId), List<Listener>> _bySource = new();
		private readonly Dictionary<object, List<Listener>> _bySelector = new();
		private readonly Dictionary<string, List<Listener>> _bySourceId = new();
		private readonly Dictionary<IListenerOwner, List<Listener>> _byOwner = new(ReferenceEqualityComparer.Instance);
		private long _sequence;

		public IEventListener ListenTo<T>(EventSelector selector, Event<T> key, IListenerOwner owner, Action<T> handler, int priority = DefaultPriority)
			=> Attach(new Listener(key, owner, handler, priority) { Selector = selector });

		public IEventListener ListenTo<T>(EventSelector selector, Event<T> key, IListenerOwner owner, Action handler, int priority = DefaultPriority)
			=> Attach(new Listener(key, owner, handler, priority) { Selector = selector });

		public IEventListener ListenTo<T>(IEventSource source, Event<T> key, IListenerOwner owner, Action<T> handler, int priority = DefaultPriority)
			=> ListenTo(source.ID, key, owner, handler, priority);

		public IEventListener ListenTo<T>(IEventSource source, Event<T> key, IListenerOwner owner, Action handler, int priority = DefaultPriority)
			=> ListenTo(source.ID, key, owner, handler, priority);

		public IEventListener ListenTo<T>(string sourceId, Event<T> key, IListenerOwner owner, Action<T> handler, int priority = DefaultPriority)
			=> Attach(new Listener(key, owner, handler, priority) { SourceId = sourceId });

		public IEventListener ListenTo<T>(string sourceId, Event<T> key, IListenerOwner owner, Action handler, int priority = DefaultPriority)
			=> Attach(new Listener(key, owner, handler, priority) { SourceId = sourceId });

		public void Trigger<T>(IEventSource source, Event<T> key, T data) {
			_bySource.TryGetValue((key, source.ID), out var direct);
			_bySelector.TryGetValue(key, out var selected);
			if (direct == null && selected == null)
				return;

			IEnumerable<Listener> candidates = direct ?? Enumerable.Empty<Listener>();
			if (selected != null)
				candidates = candidates.Concat(selected.Where(l => l.Selector.Matches(source)));
			// The snapshot lets handlers listen and stop listening while the event is delivered; a
			// listener removed by an earlier handler is skipped.
			var ordered = candidates
				.OrderByDescending(l => l.Priority)
				.ThenBy(l => l.Sequence)
				.ToArray();
			foreach (var listener in ordered) {
				if (listener.IsRemoved)
					continue;
				switch (listener.Handler) {
					case Action<T> withData:
						withData(data);
						break;
					case Action plain:
						plain();
						break;
				}
			}
		}

		public void RemoveListener(IEventListener listener) {
			if (listener is Listener l)
				Remove(l);
		}

		public void RemoveAllListenersBetween(IEventSource source, IListenerOwner owner) {
			if (!_byOwner.TryGetValue(owner, out var owned))
				return;
			foreach (var listener in owned.Where(l => l.SourceId == source.ID).ToArray())
				Remove(listener);
		}

		/// <summary>
		/// Drops every listener the thing owns and every listener to it as a source; called when
		/// the thing goes away.
		/// </summary>
		public void Forget(object thing) {
			if (thing is IListenerOwner owner && _byOwner.TryGetValue(owner, out var owned)) {
				foreach (var listener in owned.ToArray())
					Remove(listener);
			}
			if (thing is IEventSource source && source.ID != null && _bySourceId.TryGetValue(source.ID, out var toSource)) {
				foreach (var listener in toSource.ToArray())
					Remove(listener);
			}
		}

		/// <summary>
		/// Registers a listener made before its source had a place in a world.
		/// </summary>
		internal IEventListener Attach(Listener listener, string sourceId) {
			listener.SourceId = sourceId;
			return Attach(listener);
		}

		private IEventListener Attach(Listener listener) {
			listener.Sequence = ++_sequence;
			if (listener.Selector != null) {
				Add(_bySelector, listener.Key, listener);
			}
			else {
				Add(_bySource, (listener.Key, listener.SourceId), listener);
				Add(_bySourceId, listener.SourceId, listener);
			}
			if (listener.Owner != null)
				Add(_byOwner, listener.Owner, listener);
			return listener;
		}

		private void Remove(Listener listener) {
			if (listener.IsRemoved)
				return;
			listener.IsRemoved = true;
			if (listener.Selector != null) {
				RemoveFrom(_bySelector, listener.Key, listener);
			}
			else {
				RemoveFrom(_bySource, (listener.Key, listener.SourceId), listener);
				RemoveFrom(_bySourceId, listener.SourceId, listener);
			}
			if (listener.Owner != null)
				RemoveFrom(_byOwner, listener.Owner, listener);
		}

		private static void Add<TKey>(Dictionary<TKey, List<Listener>> index, TKey key, Listener listener) {
			if (!index.TryGetValue(key, out var list))
				index[key] = list = new List<Listener>();
			list.Add(listener);
		}

		private static void RemoveFrom<TKey>(Dictionary<TKey, List<Listener>> index, TKey key, Listener listener) {
			if (!index.TryGetValue(key, out var list))
				return;
			list.Remove(listener);
			if (list.Count == 0)
				index.Remove(key);
		}

		internal sealed class Listener : IEventListener {
			public object Key { get; }
			public IListenerOwner Owner { get; }
			public Delegate Handler { get; }
			public int Priority { get; }
			public EventSelector Selector { get; init; }
			public string SourceId { get; set; }
			public long Sequence { get; set; }
			public bool IsRemoved { get; set; }

			public Listener(object key, IListenerOwner owner, Delegate handler, int priority) {
				Key = key;
				Owner = owner;
				Handler = handler;
				Priority = priority;
			}
		}
	}
}
