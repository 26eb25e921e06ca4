namespace Meve.Extensions {
	using System.Text;

	public static class StringExtensions {

		public static string CapitalizeFirst(this string text) {
			if (string.IsNullOrEmpty(text)) return text;
			return char.ToUpperInvariant(text[0]) + text.Substring(1);
		}

		public static string Repeat(this string text, int count) {
			var builder = new StringBuilder(text.Length * count);
			for (var i = 0; i < count; i++) builder.Append(text);
			return builder.ToString();
		}
	}

}
