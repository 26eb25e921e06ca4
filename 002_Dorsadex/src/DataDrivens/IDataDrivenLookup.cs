/*
 * An All member of this type lets deserialization find items by id.
 */
namespace Dorsadex.DataDrivens {
	public interface IDataDrivenLookup {
		DataDriven Get(string id);
	}
}
