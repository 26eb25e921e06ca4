namespace Meve.Utilities {

	public static class Strings {

		/// <summary>True for a null or empty string.</summary>
		public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);
	}

}
