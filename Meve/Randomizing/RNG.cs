namespace Meve.Randomizing {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	/// <summary>
	/// A seeded generator (SplitMix64): the same seed always gives the same sequence, on every
	/// platform and run, so whatever is generated from a seed can be generated again.
	/// </summary>
	public class RNG : IRNG {

		private ulong _state;

		public RNG(long seed) {
			_state = unchecked((ulong)seed);
		}

		/// <summary>Seeded from the clock and a counter, so each such generator differs.</summary>
		public RNG() : this(Randomness.RandomSeed) { }

		public ulong NextULong() {
			unchecked {
				var z = _state += 0x9E3779B97F4A7C15UL;
				z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
				z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
				return z ^ (z >> 31);
			}
		}

		/// <summary>Uniform in [0, 1), with 53 bits.</summary>
		public double NextDouble() => (NextULong() >> 11) * (1.0 / (1UL << 53));

		public float Float(float max) => Float(0f, max);

		public float Float(float min, float max) {
			var value = (float)(min + (max - min) * NextDouble());
			// Rounding to float can reach max itself; keep the range half-open.
			return value >= max && max > min ? min : value;
		}

		/// <summary>Uniform in [0, max); 0 when max is 0 or less.</summary>
		public long Long(long max) => max <= 0 ? 0 : (long)(NextULong() % (ulong)max);

		public int Int(int max) => Int(0, max);

		public int Int(int min, int max) => max <= min ? min : (int)(min + Long((long)max - min));

		public int RandomIntUnder(int max) => Int(0, max);

		public bool WithProbability(float probability) => NextDouble() < probability;

		/// <summary>A uniformly chosen element; default for an empty sequence.</summary>
		public T Pick<T>(IEnumerable<T> items) {
			var list = items as IReadOnlyList<T> ?? items.ToList();
			return list.Count == 0 ? default : list[Int(list.Count)];
		}

		/// <summary>Shuffles in place (Fisher-Yates).</summary>
		public void Shuffle<T>(IList<T> items) {
			for (var i = items.Count - 1; i > 0; i--) {
				var j = Int(i + 1);
				(items[i], items[j]) = (items[j], items[i]);
			}
		}

		public Vector2 PointIn(Rect area) => new Vector2(Float(area.xMin, area.xMax), Float(area.yMin, area.yMax));

		public Vector3 PointInsideUnitSphere() {
			while (true) {
				float x = Float(-1f, 1f), y = Float(-1f, 1f), z = Float(-1f, 1f);
				if (x * x + y * y + z * z <= 1f) return new Vector3(x, y, z);
			}
		}

		public Vector3 PointOnUnitSphere() {
			while (true) {
				var p = PointInsideUnitSphere();
				var length = MathF.Sqrt(p.x * p.x + p.y * p.y + p.z * p.z);
				if (length > 1e-4f) return new Vector3(p.x / length, p.y / length, p.z / length);
			}
		}
	}

}
