namespace Meve.Worlds.Relations {

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Models;

	internal interface IRelatedList {
		void Link(Model other);
		void Unlink(Model other);
		void Clear();
	}

	/// <summary>
	/// A model's live list of the models it is related to by one relation. Adding or removing here
	/// changes the other model's list for the inverse relation too, then triggers the relation's
	/// Changed event on both models.
	/// </summary>
	public class RelatedList<T> : IList<T>, IReadOnlyList<T>, IRelatedList {
		private readonly Model _owner;
		private readonly Relation _relation;
		private readonly List<T> _items = new List<T>();

		internal RelatedList(Model owner, Relation relation) {
			_owner = owner;
			_relation = relation;
		}

		public int Count => _items.Count;
		public bool IsReadOnly => false;

		public T this[int index] {
			get => _items[index];
			set {
				RemoveAt(index);
				Insert(index, value);
			}
		}

		public void Add(T item) => Insert(_items.Count, item);

		public void AddRange(IEnumerable<T> items) {
			foreach (var item in items.ToArray())
				Add(item);
		}

		/// <summary>
		/// A model is in the list at most once; inserting it again does nothing.
		/// </summary>
		public void Insert(int index, T item) {
			if (_items.Contains(item))
				return;
			var other = AsModel(item);
			_items.Insert(index, item);
			other.ListFor(_relation.Inverse).Link(_owner);
			Changed(other);
		}

		public bool Remove(T item) {
			if (!_items.Remove(item))
				return false;
			var other = AsModel(item);
			other.ListFor(_relation.Inverse).Unlink(_owner);
			Changed(other);
			return true;
		}

		public void RemoveAt(int index) => Remove(_items[index]);

		public void Clear() {
			foreach (var item in _items.ToArray())
				Remove(item);
		}

		public bool Contains(T item) => _items.Contains(item);
		public int IndexOf(T item) => _items.IndexOf(item);
		public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		void IRelatedList.Link(Model other) {
			var item = (T)(object)other;
			if (!_items.Contains(item))
				_items.Add(item);
		}

		void IRelatedList.Unlink(Model other) => _items.Remove((T)(object)other);

		private void Changed(Model other) {
			_owner.Trigger(_relation.Events.Changed, new RelationEventData(_owner, other));
			other.Trigger(_relation.Inverse.Events.Changed, new RelationEventData(other, _owner));
		}

		private static Model AsModel(T item) => item as Model
			?? throw new ArgumentException($"Only models can be related, not '{item}'.");
	}

	/// <summary>
	/// A relation read as a single value: the first related model, or null.
	/// </summary>
	public readonly struct RelatedValue<T> {
		private readonly RelatedList<T> _list;

		internal RelatedValue(RelatedList<T> list) {
			_list = list;
		}

		public T Get() => _list.Count > 0 ? _list[0] : default;

		/// <summary>
		/// Relates to the given model alone (to none for null).
		/// </summary>
		public void ChangeTo(T value) {
			if (_list.Count == 1 && Equals(_list[0], value))
				return;
			_list.Clear();
			if (value != null)
				_list.Add(value);
		}
	}
}
