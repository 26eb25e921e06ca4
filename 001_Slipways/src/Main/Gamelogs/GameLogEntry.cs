/*
 * A log entry is a type string plus a dictionary of arbitrary data, and both are serialized as
 * JSON properties. Its date is read from the "date" key, parsed as a string against the world's
 * Time.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Newtonsoft.Json;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Meve.Worlds;

namespace Slipways.Main.Gamelogs {
	[System.Serializable]
	public class GameLogEntry {
		[JsonProperty] Dictionary<string, object> _data;

		/// Identifier for the type of entry.
		[JsonProperty] public string EntryType { get; private set; }

		[JsonIgnore] public Dictionary<string, object> DataDictionary => _data;

		public GameLogEntry(string entryType, Dictionary<string, object> data) {
			_data = data;
			EntryType = entryType;
		}

		public GameDate HappenedOn(World world) {
			if (!_data.ContainsKey("date")) {
				return null;
			}

			// Returns null when no "date" key exists, and otherwise casts the stored value to
			// string before parsing it.
			return GameDate.FromString(world.Any<Time>(), (string) _data["date"]);
		}

		public bool Has(string key) {
			return _data.ContainsKey(key);
		}

		public T Data<T>(string key) {
			// This is a direct cast, so a missing key or a value of another type throws, and Has
			// can be checked first.
			return (T) _data[key];
		}

		public override string ToString() {
			var dataStr = _data.Select(kvp => $"{kvp.Key}:{kvp.Value}").JoinToString(", ");
			return $"{EntryType}[{dataStr}]";
		}
	}
}
