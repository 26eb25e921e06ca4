/*
 * Wraps a data source so that rows read through it return their "Text" column enclosed in
 * parentheses, while categories, other columns and row operations pass straight through to the
 * wrapped objects.
 */
using System.Linq;
using Slipways.Main;
using Dorsadex;

namespace Slipways.General.GameData
{
	public class FallbackTranslationsSource : IDataSource
	{
		public class FallbackRow : IDataRow
		{
			private IDataRow _original;

			public FallbackRow(IDataRow original)
			{
				this._original = original;
			}

			public string this[string column]
			{
				get
				{
					// Only the exact column name "Text" is changed; for example a value of
					// "Launch" is returned as "(Launch)".
					if (column == "Text")
					{
						return $"({_original[column]})";
					}
					
					return _original[column];
				}
			}

			public bool Has(string column)
			{
				return _original.Has(column);
			}

			public string ErrorContext(string column)
			{
				return _original.ErrorContext(column);
			}

			public void OverrideID(string newID)
			{
				_original.OverrideID(newID);
			}
		}

		private IDataSource _wrapped;
		
		public FallbackTranslationsSource(IDataSource wrapped)
		{
			this._wrapped = wrapped;
		}

		public System.Collections.Generic.IEnumerable<IDataRow> Data(System.Collections.Generic.IEnumerable<string> categories)
		{
			// Rows are wrapped lazily as the sequence is enumerated, so each enumeration creates
			// new wrapper objects.
			return _wrapped.Data(categories).Select(row => new FallbackRow(row));
		}

		public bool HasData(string category)
		{
			return _wrapped.HasData(category);
		}

		public System.Collections.Generic.IEnumerable<string> Categories {
			get { return _wrapped.Categories; }
		}
	}
}
