namespace Meve.Collections {
	using System;
	using System.Collections.Generic;

	/// <summary>A double-ended queue; only the ends the callers use are exposed.</summary>
	public class Deque<T> {

		private readonly LinkedList<T> _items = new LinkedList<T>();

		public int Count => _items.Count;

		public void AddToBack(T item) {
			_items.AddLast(item);
		}

		public T RemoveFromFront() {
			if (_items.Count == 0) throw new InvalidOperationException("RemoveFromFront on an empty deque.");
			var item = _items.First.Value;
			_items.RemoveFirst();
			return item;
		}
	}

}
