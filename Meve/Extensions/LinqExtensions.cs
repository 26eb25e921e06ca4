namespace Meve.Extensions {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Sequence helpers. MinBy/MaxBy/ToHashSet are .NET's own (System.Linq), so they are not
	/// declared here: a second declaration would make every call ambiguous.
	/// </summary>
	public static class LinqExtensions {

		public static string JoinToString<T>(this IEnumerable<T> items, string separator) {
			return string.Join(separator, items);
		}

		public static HashSet<T> ToSet<T>(this IEnumerable<T> items) {
			return new HashSet<T>(items);
		}

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
			foreach (var item in items) action(item);
		}

		/// <summary>The element with the smallest key; default when there is none.</summary>
		public static T MinByOrDefault<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key) {
			return items.MinByOrDefault(key, out _);
		}

		/// <summary>The element with the smallest key and that key; defaults when there is none.</summary>
		public static T MinByOrDefault<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key, out TKey minimum) {
			return Extreme(items, key, -1, out minimum);
		}

		/// <summary>The element with the largest key; default when there is none.</summary>
		public static T MaxByOrDefault<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key) {
			return Extreme(items, key, 1, out _);
		}

		private static T Extreme<T, TKey>(IEnumerable<T> items, Func<T, TKey> key, int sign, out TKey best) {
			var comparer = Comparer<TKey>.Default;
			T result = default;
			best = default;
			var found = false;
			foreach (var item in items) {
				var k = key(item);
				if (!found || comparer.Compare(k, best) * sign > 0) {
					result = item;
					best = k;
					found = true;
				}
			}
			return result;
		}

		/// <summary>Each element with its position: foreach (var (i, x) in xs.Enumerate()).</summary>
		public static IEnumerable<(int, T)> Enumerate<T>(this IEnumerable<T> items) {
			var index = 0;
			foreach (var item in items) yield return (index++, item);
		}

		public static IEnumerable<T> NotNull<T>(this IEnumerable<T> items) where T : class {
			return items.Where(item => item != null);
		}

		/// <summary>The elements with the separator between neighbours (not before the first or after the last).</summary>
		public static IEnumerable<T> IntersperseWith<T>(this IEnumerable<T> items, T separator) {
			var first = true;
			foreach (var item in items) {
				if (!first) yield return separator;
				first = false;
				yield return item;
			}
		}

		/// <summary>The elements' texts, comma-separated, in brackets: "[a, b]".</summary>
		public static string Stringify<T>(this IEnumerable<T> items) {
			return "[" + items.JoinToString(", ") + "]";
		}
	}

}
