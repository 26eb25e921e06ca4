namespace Meve.Utilities {
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using Meve.Extensions;
	using UnityEngine;

	/// <summary>
	/// Builds TextMeshPro rich text: each helper wraps the text in one tag pair. Numbers are written
	/// with the invariant culture so the markup reads the same under every system locale.
	/// </summary>
	public static class RichText {

		private static readonly Regex Tag = new Regex("<[^<>]+>");
		private static readonly Regex SpriteTag = new Regex("<sprite(?![^>]*\\bcolor=)([^>]*)>");

		private static string Number(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);
		private static string Percent(float factor) => Number(factor * 100f) + "%";

		public static string WithColor(this string text, Color color) => $"<color={color.Hex()}>{text}</color>";

		/// <summary>Size as a factor of the current size (0.7 = 70%).</summary>
		public static string WithSize(this string text, float factor) => $"<size={Percent(factor)}>{text}</size>";

		public static string Uppercase(this string text) => string.IsNullOrEmpty(text) ? text : $"<uppercase>{text}</uppercase>";

		public static string Italics(this string text) => $"<i>{text}</i>";

		public static string Underline(this string text) => $"<u>{text}</u>";

		/// <summary>Alignment by TextMeshPro's name: "left", "center", "right", "justified".</summary>
		public static string Aligned(this string text, string alignment = "left") => $"<align={alignment}>{text}</align>";

		public static string Center(this string text) => text.Aligned("center");

		/// <summary>Indent in ems.</summary>
		public static string Indent(this string text, float ems) => $"<indent={Number(ems)}em>{text}</indent>";

		/// <summary>The text at the given opacity (0..1); full opacity again after it.</summary>
		public static string WithAlpha(this string text, float alpha) {
			var value = System.Math.Clamp((int)System.Math.Round(alpha * 255f), 0, 255);
			return $"<alpha=#{value:X2}>{text}<alpha=#FF>";
		}

		/// <summary>The text in the font asset of that name.</summary>
		public static string WithFont(this string text, string font) => $"<font=\"{font}\">{text}</font>";

		/// <summary>Gives every inline sprite that has no colour of its own the given tint.</summary>
		public static string TintSprites(this string text, Color tint) =>
			SpriteTag.Replace(text, match => $"<sprite{match.Groups[1].Value} color={tint.Hex()}>");

		/// <summary>A paragraph break whose empty line is the given fraction of a line high.</summary>
		public static string ParagraphSpacer(float lineFraction = 0.5f) => $"\n<size={Percent(lineFraction)}>\n</size>";

		/// <summary>Replaces each blank line between paragraphs with a spacer of the given height.</summary>
		public static string SpaceParagraphs(this string text, float lineFraction) =>
			text.Replace("\n\n", ParagraphSpacer(lineFraction));

		public static string Paragraphs(IEnumerable<string> paragraphs, float lineFraction) =>
			paragraphs.JoinToString(ParagraphSpacer(lineFraction));

		/// <summary>The text without any markup tags.</summary>
		public static string StripTags(this string text) => text == null ? null : Tag.Replace(text, "");
	}

}
