namespace Dorsadex {

	using System.Collections.Generic;

	public static class DataSources {

		/// <summary>
		/// The rows of one category (a sheet); a source without it gives no rows.
		/// </summary>
		public static IEnumerable<IDataRow> Data(IDataSource source, string category) {
			return source.Data(new[] { category });
		}

	}

}
