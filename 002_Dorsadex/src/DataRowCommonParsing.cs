namespace Dorsadex {

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	using Dorsadex.Exceptions;

	/// <summary>
	/// Reads typed values out of data rows. The strict readers throw a ParseException naming the
	/// row and column when the column is missing or the cell does not hold the expected value.
	/// These are plain static methods, so a 'using static' of this class can call them by name;
	/// DataRowParsingExtensions offers the same readers on rows.
	/// </summary>
	public static class DataRowCommonParsing {

		private const string IDColumn = "ID";

		/// <summary>
		/// The row's trimmed ID; a row without one is an error.
		/// </summary>
		public static string ID(IDataRow row) {
			var id = String(row, IDColumn).Trim();
			if (id.Length == 0) throw Error(row, IDColumn, "the row has no ID");
			return id;
		}

		/// <summary>
		/// The cell's text as written, an empty string for an empty cell.
		/// </summary>
		public static string String(IDataRow row, string column) {
			RequireColumn(row, column);
			return row[column] ?? "";
		}

		/// <summary>
		/// The cell's text, or null when the cell is empty or blank.
		/// </summary>
		public static string StringWithNull(IDataRow row, string column) {
			RequireColumn(row, column);
			return NullIfBlank(row[column]);
		}

		/// <summary>
		/// Like StringWithNull, but a missing column also gives null instead of an error.
		/// </summary>
		public static string SafeString(IDataRow row, string column) {
			if (!row.Has(column)) return null;
			return NullIfBlank(row[column]);
		}

		public static bool IsNumber(IDataRow row, string column) {
			var text = SafeString(row, column);
			return text != null && TryFloat(text, out _);
		}

		public static float Float(IDataRow row, string column) {
			var text = Required(row, column);
			if (!TryFloat(text, out var value)) throw Error(row, column, $"'{text}' is not a number");
			return value;
		}

		public static int Int(IDataRow row, string column) {
			var text = Required(row, column);
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)) return value;
			// Spreadsheets store every number as a double, so "3.0" counts as a whole number.
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d == Math.Floor(d) && Math.Abs(d) <= int.MaxValue) {
				return (int)d;
			}
			throw Error(row, column, $"'{text}' is not a whole number");
		}

		/// <summary>
		/// An empty cell is false; otherwise the cell must hold a yes/no value.
		/// </summary>
		public static bool Bool(IDataRow row, string column) {
			RequireColumn(row, column);
			var text = NullIfBlank(row[column]);
			if (text == null) return false;
			switch (text.Trim().ToLowerInvariant()) {
				case "true": case "yes": case "y": case "x": case "1":
					return true;
				case "false": case "no": case "n": case "0":
					return false;
				default:
					throw Error(row, column, $"'{text}' is not a yes/no value");
			}
		}

		/// <summary>
		/// The cell split at commas, each entry trimmed; empty entries are dropped.
		/// </summary>
		public static IEnumerable<string> CommaSeparatedStrings(IDataRow row, string column) {
			return SplitList(String(row, column));
		}

		/// <summary>
		/// Runs a parser over the cell's text; whatever it raises comes back as a ParseException
		/// naming the cell.
		/// </summary>
		public static IEnumerable<T> ParseWith<T>(IDataRow row, string column, Func<string, IEnumerable<T>> parser) {
			var text = String(row, column);
			try {
				// Materialized here, so errors of lazy parsers are raised inside the wrapper.
				return parser(text).ToList();
			} catch (Exception e) {
				throw ParseException.WrapWithContext(e, row, column);
			}
		}

		/// <summary>
		/// The entry of 'all' named by the cell. An empty cell gives null unless the reference is
		/// required; an ID that 'all' does not hold is always an error.
		/// </summary>
		public static T Ref<T>(IDataRow row, string column, IReadOnlyDictionary<string, T> all, bool required) where T : class {
			var id = SafeString(row, column)?.Trim();
			if (id == null) {
				if (required) throw Error(row, column, "a reference is required here");
				return null;
			}
			return Lookup(row, column, id, all);
		}

		/// <summary>
		/// The entries of 'all' named by a comma-separated cell, in the cell's order; an empty cell
		/// gives an empty list.
		/// </summary>
		public static List<T> RefList<T>(IDataRow row, string column, IReadOnlyDictionary<string, T> all) where T : class {
			return SplitList(String(row, column)).Select(id => Lookup(row, column, id, all)).ToList();
		}

		/// <summary>
		/// A colour written as hex: "#RRGGBB" or "#RRGGBBAA", the '#' optional.
		/// </summary>
		public static UnityEngine.Color Color(IDataRow row, string column) {
			var text = Required(row, column).Trim().TrimStart('#');
			if ((text.Length != 6 && text.Length != 8) || !uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgba)) {
				throw Error(row, column, $"'{text}' is not a hex colour (#RRGGBB or #RRGGBBAA)");
			}
			if (text.Length == 6) rgba = (rgba << 8) | 0xFF;
			return new UnityEngine.Color(
				((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f
			);
		}

		/// <summary>
		/// One "key: value" pair per line, split at the first colon; blank lines are skipped, a
		/// missing column or empty cell gives an empty mapping, and a line without a colon is an
		/// error.
		/// </summary>
		public static Dictionary<string, string> Mapping(IDataRow row, string column) {
			var mapping = new Dictionary<string, string>();
			var text = SafeString(row, column);
			if (text == null) return mapping;
			foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)) {
				var colon = line.IndexOf(':');
				if (colon < 0) throw Error(row, column, $"'{line}' is not a 'key: value' line");
				mapping[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			return mapping;
		}

		private static void RequireColumn(IDataRow row, string column) {
			if (!row.Has(column)) throw Error(row, column, "the column is missing");
		}

		private static string Required(IDataRow row, string column) {
			RequireColumn(row, column);
			var text = NullIfBlank(row[column]);
			if (text == null) throw Error(row, column, "a value is required here");
			return text.Trim();
		}

		private static T Lookup<T>(IDataRow row, string column, string id, IReadOnlyDictionary<string, T> all) {
			if (!all.TryGetValue(id, out var value) || value == null) throw Error(row, column, $"unknown ID '{id}'");
			return value;
		}

		private static bool TryFloat(string text, out float value) {
			return float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		private static IEnumerable<string> SplitList(string text) {
			return text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}

		private static string NullIfBlank(string text) {
			return string.IsNullOrWhiteSpace(text) ? null : text;
		}

		private static ParseException Error(IDataRow row, string column, string problem) {
			return new ParseException(row.ErrorContext(column) + ": " + problem + ".");
		}

	}

}
