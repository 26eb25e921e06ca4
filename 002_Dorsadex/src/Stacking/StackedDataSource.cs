namespace Dorsadex.Stacking {

	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Several sources read as one, later sources stacking over earlier ones: a row whose ID an
	/// earlier row already used takes that row's place, its blank cells keeping the earlier row's
	/// values (a translation's blank text leaves the English one). A row whose ID starts with '-'
	/// or '!' removes the earlier rows with the rest of the ID and is itself passed on, so a reader
	/// that stacks this source over others can remove the ID there too. Rows without an ID column
	/// or with an empty ID are passed on as they are.
	/// </summary>
	public class StackedDataSource : IDataSource {

		private readonly List<IDataSource> _sources;

		public StackedDataSource(IEnumerable<IDataSource> sources) {
			_sources = sources.ToList();
		}

		public IEnumerable<IDataRow> Data(IEnumerable<string> categories) {
			var categoryList = categories.ToList();
			var rows = new List<IDataRow>();
			var positions = new Dictionary<string, int>();

			foreach (var source in _sources) {
				foreach (var row in source.Data(categoryList)) {
					var id = row.Has("ID") ? row["ID"]?.Trim() : null;
					if (string.IsNullOrEmpty(id)) {
						rows.Add(row);
						continue;
					}

					if (id.StartsWith("-") || id.StartsWith("!")) {
						var removedID = id.Substring(1).Trim();
						if (positions.TryGetValue(removedID, out var removedAt)) {
							rows[removedAt] = null;
							positions.Remove(removedID);
						}
					}

					if (positions.TryGetValue(id, out var at)) {
						rows[at] = new StackedRow(rows[at], row);
					} else {
						positions[id] = rows.Count;
						rows.Add(row);
					}
				}
			}

			return rows.Where(row => row != null).ToList();
		}

		public bool HasData(string category) {
			return _sources.Any(source => source.HasData(category));
		}

		public IEnumerable<string> Categories {
			get { return _sources.SelectMany(source => source.Categories).Distinct().ToList(); }
		}

		private class StackedRow : IDataRow {

			private readonly IDataRow _earlier;
			private readonly IDataRow _later;

			public StackedRow(IDataRow earlier, IDataRow later) {
				_earlier = earlier;
				_later = later;
			}

			public bool Has(string column) {
				return _later.Has(column) || _earlier.Has(column);
			}

			public string this[string column] {
				get { return string.IsNullOrWhiteSpace(_later[column]) ? _earlier[column] : _later[column]; }
			}

			public string ErrorContext(string column) {
				return string.IsNullOrWhiteSpace(_later[column]) ? _earlier.ErrorContext(column) : _later.ErrorContext(column);
			}

			public void OverrideID(string newID) {
				_later.OverrideID(newID);
			}

		}

	}

}
