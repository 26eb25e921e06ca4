namespace Meve.Extensions {
	using System;
	using System.Collections.Generic;

	public static class ListExtensions {

		/// <summary>Removes and returns the first element; throws on an empty list.</summary>
		public static T PopFirst<T>(this IList<T> list) {
			if (list.Count == 0) throw new InvalidOperationException("PopFirst on an empty list.");
			var item = list[0];
			list.RemoveAt(0);
			return item;
		}

		/// <summary>Removes and returns the last element; throws on an empty list.</summary>
		public static T PopLast<T>(this IList<T> list) {
			if (list.Count == 0) throw new InvalidOperationException("PopLast on an empty list.");
			var item = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return item;
		}

		public static T PopFirstOrDefault<T>(this IList<T> list) {
			return list.Count > 0 ? list.PopFirst() : default;
		}

		public static T PopLastOrDefault<T>(this IList<T> list) {
			return list.Count > 0 ? list.PopLast() : default;
		}

		public static int IndexOf<T>(this IReadOnlyList<T> list, T item) {
			var comparer = EqualityComparer<T>.Default;
			for (var i = 0; i < list.Count; i++) {
				if (comparer.Equals(list[i], item)) return i;
			}
			return -1;
		}

		/// <summary>The index of the first element that matches; -1 when none does.</summary>
		public static int IndexWhere<T>(this IList<T> list, Func<T, bool> predicate) {
			for (var i = 0; i < list.Count; i++) {
				if (predicate(list[i])) return i;
			}
			return -1;
		}

		public static void AddRange<T>(this IList<T> list, IEnumerable<T> items) {
			foreach (var item in items) list.Add(item);
		}
	}

}
