namespace Meve.Randomizing {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using UnityEngine;

	/// <summary>
	/// Random values from the shared unseeded generator, or from a given one; and seeded
	/// generators made from any mix of numbers and strings.
	/// </summary>
	public static class Randomness {

		private static long s_seedCounter = DateTime.UtcNow.Ticks;
		private static readonly ThreadLocal<RNG> s_default = new ThreadLocal<RNG>(() => new RNG(RandomSeed));

		/// <summary>A fresh seed, different on each read.</summary>
		public static long RandomSeed {
			get {
				var mixer = new RNG(Interlocked.Increment(ref s_seedCounter) * 31 + Environment.TickCount64);
				return (long)mixer.NextULong();
			}
		}

		/// <summary>The shared unseeded generator (one per thread).</summary>
		public static IRNG DefaultRNG() => s_default.Value;

		/// <summary>
		/// A generator seeded from the parts (numbers and strings, in order): the same parts always
		/// give the same sequence; a number and its text count as the same part.
		/// </summary>
		public static IRNG SeededRNG(params object[] parts) {
			var hash = 14695981039346656037UL;
			foreach (var part in parts) {
				hash = Fnv(hash, Convert.ToString(part, CultureInfo.InvariantCulture) ?? "");
				hash = unchecked((hash ^ 0x1F) * 1099511628211UL);
			}
			return new RNG(unchecked((long)hash));
		}

		/// <summary>A stable number for a text (the same on every run, unlike string.GetHashCode).</summary>
		public static int StringToSeed(string text) {
			var hash = Fnv(14695981039346656037UL, text ?? "");
			return unchecked((int)(hash ^ (hash >> 32)));
		}

		private static ulong Fnv(ulong hash, string text) {
			unchecked {
				foreach (var c in text) {
					hash = (hash ^ (byte)c) * 1099511628211UL;
					hash = (hash ^ (byte)(c >> 8)) * 1099511628211UL;
				}
				return hash;
			}
		}

		public static float Float() => s_default.Value.Float(0f, 1f);

		public static float Float(float max) => s_default.Value.Float(0f, max);

		public static float Float(float min, float max) => s_default.Value.Float(min, max);

		/// <summary>Uniform in [min, max).</summary>
		public static int Int(int min, int max) => s_default.Value.Int(min, max);

		public static int Int(IRNG rng, int min, int max) => rng.Int(min, max);

		/// <summary>Uniform in [0, max).</summary>
		public static long Long(long max) => s_default.Value.Long(max);

		public static bool WithProbability(float probability) => s_default.Value.WithProbability(probability);

		public static T Pick<T>(this IEnumerable<T> items) => s_default.Value.Pick(items);

		public static T Pick<T>(IRNG rng, IEnumerable<T> items) => rng.Pick(items);

		/// <summary>A uniformly chosen element that is not among the excluded; default when none is left.</summary>
		public static T PickExcluding<T>(IRNG rng, IEnumerable<T> items, ICollection<T> excluded) =>
			rng.Pick(items.Where(item => !excluded.Contains(item)));

		/// <summary>Up to count distinct elements (by position), in random order.</summary>
		public static List<T> PickMany<T>(this IEnumerable<T> items, int count) {
			var pool = items.ToList();
			s_default.Value.Shuffle(pool);
			return pool.Take(count).ToList();
		}

		public static Vector2 PointIn(IRNG rng, Rect area) => rng.PointIn(area);

		/// <summary>Uniform inside the box.</summary>
		public static Vector3 PointIn(Bounds volume) {
			var min = volume.min;
			var max = volume.max;
			return new Vector3(Float(min.x, max.x), Float(min.y, max.y), Float(min.z, max.z));
		}

		public static Vector2 PointInsideUnitCircle() {
			while (true) {
				float x = Float(-1f, 1f), y = Float(-1f, 1f);
				if (x * x + y * y <= 1f) return new Vector2(x, y);
			}
		}

		public static Vector2 PointOnUnitCircle(IRNG rng) {
			var angle = rng.Float(0f, 2f * MathF.PI);
			return new Vector2(MathF.Cos(angle), MathF.Sin(angle));
		}

		public static Vector3 PointInsideUnitSphere() => s_default.Value.PointInsideUnitSphere();

		public static Vector3 PointInsideUnitSphere(IRNG rng) => rng.PointInsideUnitSphere();

		public static Vector3 PointOnUnitSphere() => s_default.Value.PointOnUnitSphere();
	}

}
