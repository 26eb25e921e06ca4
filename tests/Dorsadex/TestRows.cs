/*
 * In-memory row and source types that stand in for spreadsheet data in the parsing and stacking
 * tests. TestRow holds cells in a dictionary keyed by column. TestSource serves one fixed list of
 * rows under a single category.
 */
using System.Collections.Generic;
using System.Linq;
using Dorsadex;

namespace Tests.Dorsadex
{
    /// <summary>A data row of given cells, for the parsing and stacking tests.</summary>
    public class TestRow : IDataRow
    {
        private readonly Dictionary<string, string> _cells;

        public TestRow(params (string Column, string Value)[] cells)
        {
            // ToDictionary throws ArgumentException if the same column is given twice.
            _cells = cells.ToDictionary(c => c.Column, c => c.Value);
        }

        public bool Has(string column) => _cells.ContainsKey(column);
        /// <summary>
        /// A missing column reads as null rather than throwing, which lets the stacking tests
        /// render absent values as empty.
        /// </summary>
        public string this[string column] => _cells.TryGetValue(column, out var v) ? v : null;
        /// <summary>
        /// The parsing tests expect this exact text at the start of ParseException messages.
        /// </summary>
        public string ErrorContext(string column) => $"test row, column '{column}'";
        /// <summary>
        /// Replaces the ID cell, or adds one if the row had none.
        /// </summary>
        public void OverrideID(string newID) => _cells["ID"] = newID;
    }

    /// <summary>A data source of given rows, all in one category.</summary>
    public class TestSource : IDataSource
    {
        private readonly string _category;
        private readonly IDataRow[] _rows;

        public TestSource(string category, params IDataRow[] rows)
        {
            _category = category;
            _rows = rows;
        }

        /// <summary>
        /// The rows are returned only when the requested categories include this source's category.
        /// Each call returns the same array.
        /// </summary>
        public IEnumerable<IDataRow> Data(IEnumerable<string> categories) => categories.Contains(_category) ? _rows : Enumerable.Empty<IDataRow>();
        public bool HasData(string category) => category == _category;
        public IEnumerable<string> Categories => new[] { _category };
    }
}
