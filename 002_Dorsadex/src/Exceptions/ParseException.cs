namespace Dorsadex.Exceptions {

	using System;

	/// <summary>
	/// Raised when a data cell or a declaration read from data cannot be understood.
	/// </summary>
	public class ParseException : Exception {

		public ParseException(string message) : base(message) { }

		public ParseException(string message, Exception inner) : base(message, inner) { }

		/// <summary>
		/// Wraps an error raised while reading one cell, so its message names the row and column
		/// it came from; the original error stays as the inner exception.
		/// </summary>
		public static ParseException WrapWithContext(Exception error, IDataRow row, string column) {
			return new ParseException(row.ErrorContext(column) + ": " + error.Message, error);
		}

	}

}
