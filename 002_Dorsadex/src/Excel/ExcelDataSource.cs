namespace Dorsadex.Excel {

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;

	using ExcelDataReader;

	/// <summary>
	/// The sheets of one .xls or .xlsx workbook, each sheet a category. The first row of a sheet
	/// names the columns; every later row that has any content is a data row.
	/// </summary>
	public class ExcelDataSource : IDataSource {

		static ExcelDataSource() {
			// The reader needs the legacy code pages (1252 and others) that .NET leaves out by default.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		private readonly string _path;
		private readonly Dictionary<string, List<ExcelRow>> _sheets = new Dictionary<string, List<ExcelRow>>();
		private readonly List<string> _sheetOrder = new List<string>();

		/// <summary>
		/// Reads the whole workbook at once and closes the stream.
		/// </summary>
		public ExcelDataSource(string path, Stream stream) {
			_path = path;
			using (stream) {
				using (var seekable = Seekable(stream))
				using (var reader = ExcelReaderFactory.CreateReader(seekable)) {
					do {
						ReadSheet(reader);
					} while (reader.NextResult());
				}
			}
		}

		public IEnumerable<IDataRow> Data(IEnumerable<string> categories) {
			foreach (var category in categories) {
				if (!_sheets.TryGetValue(category, out var rows)) continue;
				foreach (var row in rows) yield return row;
			}
		}

		public bool HasData(string category) {
			return _sheets.ContainsKey(category);
		}

		public IEnumerable<string> Categories {
			get { return _sheetOrder; }
		}

		private void ReadSheet(IExcelDataReader reader) {
			var sheetName = reader.Name;
			var rows = new List<ExcelRow>();
			Dictionary<string, int> columns = null;
			var rowNumber = 0;

			while (reader.Read()) {
				rowNumber++;
				var cells = new string[reader.FieldCount];
				for (var i = 0; i < cells.Length; i++) {
					cells[i] = CellText(reader.GetValue(i));
				}

				if (columns == null) {
					columns = new Dictionary<string, int>();
					for (var i = 0; i < cells.Length; i++) {
						var name = cells[i]?.Trim();
						// The first column of a given name wins; unnamed columns are not readable.
						if (!string.IsNullOrEmpty(name) && !columns.ContainsKey(name)) columns[name] = i;
					}
					continue;
				}

				if (cells.All(string.IsNullOrWhiteSpace)) continue;
				rows.Add(new ExcelRow(this, sheetName, rowNumber, columns, cells));
			}

			// A workbook with two sheets of one name keeps the first.
			if (_sheets.ContainsKey(sheetName)) return;
			_sheets[sheetName] = rows;
			_sheetOrder.Add(sheetName);
		}

		private static Stream Seekable(Stream stream) {
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;
			return copy;
		}

		/// <summary>
		/// Numbers and other typed cells are written out with the invariant culture, so "0.5" reads
		/// the same everywhere; an empty cell is null.
		/// </summary>
		private static string CellText(object value) {
			switch (value) {
				case null:
					return null;
				case string s:
					return s.Length == 0 ? null : s;
				case IFormattable f:
					return f.ToString(null, CultureInfo.InvariantCulture);
				default:
					return value.ToString();
			}
		}

		private class ExcelRow : IDataRow {

			private readonly ExcelDataSource _source;
			private readonly string _sheet;
			private readonly int _rowNumber;
			private readonly Dictionary<string, int> _columns;
			private readonly string[] _cells;
			private string _overriddenID;

			public ExcelRow(ExcelDataSource source, string sheet, int rowNumber, Dictionary<string, int> columns, string[] cells) {
				_source = source;
				_sheet = sheet;
				_rowNumber = rowNumber;
				_columns = columns;
				_cells = cells;
			}

			public bool Has(string column) {
				return _columns.ContainsKey(column);
			}

			/// <summary>
			/// Null for an empty cell or a column the sheet does not have.
			/// </summary>
			public string this[string column] {
				get {
					if (column == "ID" && _overriddenID != null) return _overriddenID;
					if (!_columns.TryGetValue(column, out var index) || index >= _cells.Length) return null;
					return _cells[index];
				}
			}

			public string ErrorContext(string column) {
				var id = this["ID"];
				var idPart = string.IsNullOrWhiteSpace(id) ? "" : $" (ID '{id.Trim()}')";
				return $"{_source._path}, sheet '{_sheet}', row {_rowNumber}{idPart}, column '{column}'";
			}

			public void OverrideID(string newID) {
				_overriddenID = newID;
			}

		}

	}

}
