namespace Meve.Worlds.Persistence.Migration {

	using System;
	using System.Text;

	/// <summary>
	/// Writes whole numbers in bases up to 36 (digits 0-9, then a-z).
	/// </summary>
	public static class NumberBases {
		private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

		public static string ToBaseXString(long value, int numberBase) {
			if (numberBase < 2 || numberBase > Digits.Length)
				throw new ArgumentOutOfRangeException(nameof(numberBase), $"Bases go from 2 to {Digits.Length}.");
			if (value == 0)
				return "0";
			var negative = value < 0;
			// Worked on the negative side, so long.MinValue has no overflow.
			var rest = negative ? value : -value;
			var digits = new StringBuilder();
			while (rest != 0) {
				digits.Insert(0, Digits[(int)-(rest % numberBase)]);
				rest /= numberBase;
			}
			if (negative)
				digits.Insert(0, '-');
			return digits.ToString();
		}
	}
}
