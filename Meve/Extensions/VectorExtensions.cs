namespace Meve.Extensions {
	using System.Collections.Generic;
	using UnityEngine;

	public static class VectorExtensions {

		/// <summary>The vector turned a quarter turn clockwise: (x, y) becomes (y, -x).</summary>
		public static Vector2 Rotate90Right(this Vector2 v) => new Vector2(v.y, -v.x);

		/// <summary>The average of the points; zero for none.</summary>
		public static Vector2 Centroid(this IEnumerable<Vector2> points) {
			float x = 0f, y = 0f;
			var count = 0;
			foreach (var p in points) {
				x += p.x;
				y += p.y;
				count++;
			}
			return count == 0 ? new Vector2(0f, 0f) : new Vector2(x / count, y / count);
		}
	}

}
