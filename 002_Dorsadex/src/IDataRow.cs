/*
 * Contracts for tabular data: a row reads string cells by column name, and a source yields rows
 * for chosen categories.
 */
namespace Dorsadex {

	using System.Collections.Generic;

	public interface IDataRow {
		bool Has(string column);
		string this[string column] { get; }
		string ErrorContext(string column);
		void OverrideID(string newID);
	}

	public interface IDataSource {

		IEnumerable<IDataRow> Data(IEnumerable<string> categories);
		bool HasData(string category);
		IEnumerable<string> Categories { get; }

	}

}
