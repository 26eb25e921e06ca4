namespace Meve.Utilities {
	using UnityEngine;

	public static class Rects {

		/// <summary>The rect grown (or shrunk) by the factor around its centre.</summary>
		public static Rect Scale(this Rect rect, float factor) {
			var size = rect.size * factor;
			return new Rect(rect.center - size * 0.5f, size);
		}
	}

}
