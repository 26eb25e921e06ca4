namespace Meve.Extensions {
	using System;
	using UnityEngine;

	public static class ColorExtensions {

		public static Color WithAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);

		public static Color MultiplyAlpha(this Color color, float factor) => new Color(color.r, color.g, color.b, color.a * factor);

		/// <summary>The colour moved towards white by the given fraction (0 = unchanged, 1 = white); alpha is kept.</summary>
		public static Color TintWhite(this Color color, float amount) =>
			new Color(color.r + (1f - color.r) * amount, color.g + (1f - color.g) * amount, color.b + (1f - color.b) * amount, color.a);

		public static Color TintBlack(this Color color, float amount) =>
			new Color(color.r * (1f - amount), color.g * (1f - amount), color.b * (1f - amount), color.a);

		/// <summary>"#RRGGBBAA", as rich-text colour tags take it.</summary>
		public static string Hex(this Color color) => $"#{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}{Byte(color.a):X2}";

		private static int Byte(float channel) => Math.Clamp((int)Math.Round(channel * 255f), 0, 255);
	}

}
