/*
 * Contract for an entry that pairs a string key with a value of the generic type.
 */
using Meve.Extensions;

namespace Slipways.General.Data
{
	public interface IKeyedEntry<TValueType>
	{
		string Key { get; }
		TValueType Value { get; }
	}
}
