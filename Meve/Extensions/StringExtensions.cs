namespace Meve.Extensions {
	using System.Text;

	public static class StringExtensions {

		public static string CapitalizeFirst(this string text) {
			if (string.IsNullOrEmpty(text)) return text;
			return char.ToUpperInvariant(text[0]) + text.Substring(1);
		}

		/// <summary>"LeftShift" gives "Left Shift": a space before each capital that follows a small letter, and the first letter capitalized.</summary>
		public static string ToCapitalizedSpaced(this string text) {
			if (string.IsNullOrEmpty(text)) return text;
			var builder = new StringBuilder(text.Length + 4);
			for (var i = 0; i < text.Length; i++) {
				if (i > 0 && char.IsUpper(text[i]) && char.IsLower(text[i - 1])) builder.Append(' ');
				builder.Append(text[i]);
			}
			return builder.ToString().CapitalizeFirst();
		}

		public static string Repeat(this string text, int count) {
			var builder = new StringBuilder(text.Length * count);
			for (var i = 0; i < count; i++) builder.Append(text);
			return builder.ToString();
		}
	}

}
