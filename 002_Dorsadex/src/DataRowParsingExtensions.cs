/*
 * Extension methods on IDataRow, each a single expression that passes the row and its arguments
 * unchanged to the DataRowCommonParsing method of the same name and returns that method's result.
 * No parsing, check or default lives here. So what a missing column, an empty cell or a bad number
 * gives is decided wholly by DataRowCommonParsing. A reader added there can be called as
 * row.Name(...) only once a matching line is added here.
 */
namespace Dorsadex {

	using System;
	using System.Collections.Generic;

	/// <summary>
	/// DataRowCommonParsing's readers called on a row: row.Float("Weight").
	/// </summary>
	public static class DataRowParsingExtensions {

		/// <summary>
		/// Extension methods bind at compile time and lose to any instance method with the same
		/// name and parameters on the row's static type. A row class declaring its own ID() or
		/// Int(string) would therefore be called instead of these.
		/// </summary>
		public static string ID(this IDataRow row) => DataRowCommonParsing.ID(row);
		public static string String(this IDataRow row, string column) => DataRowCommonParsing.String(row, column);
		public static string StringWithNull(this IDataRow row, string column) => DataRowCommonParsing.StringWithNull(row, column);
		public static string SafeString(this IDataRow row, string column) => DataRowCommonParsing.SafeString(row, column);
		public static bool IsNumber(this IDataRow row, string column) => DataRowCommonParsing.IsNumber(row, column);
		public static float Float(this IDataRow row, string column) => DataRowCommonParsing.Float(row, column);
		public static int Int(this IDataRow row, string column) => DataRowCommonParsing.Int(row, column);
		public static bool Bool(this IDataRow row, string column) => DataRowCommonParsing.Bool(row, column);
		public static IEnumerable<string> CommaSeparatedStrings(this IDataRow row, string column) => DataRowCommonParsing.CommaSeparatedStrings(row, column);
		public static IEnumerable<T> ParseWith<T>(this IDataRow row, string column, Func<string, IEnumerable<T>> parser) => DataRowCommonParsing.ParseWith(row, column, parser);
		public static T Ref<T>(this IDataRow row, string column, IReadOnlyDictionary<string, T> all, bool required) where T : class => DataRowCommonParsing.Ref(row, column, all, required);
		public static List<T> RefList<T>(this IDataRow row, string column, IReadOnlyDictionary<string, T> all) where T : class => DataRowCommonParsing.RefList(row, column, all);
		public static UnityEngine.Color Color(this IDataRow row, string column) => DataRowCommonParsing.Color(row, column);
		public static Dictionary<string, string> Mapping(this IDataRow row, string column) => DataRowCommonParsing.Mapping(row, column);

	}

}
