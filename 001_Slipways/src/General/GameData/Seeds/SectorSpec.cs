/*
 * Describes a sector's seed: a text seed, the numeric game seed, a seed version, whether the seed
 * is known, a sector type index and a list of mutators. It is built from a bare numeric seed with
 * placeholder values, from a dictionary handed over from Python, or by Json.NET through the
 * private constructor and JsonProperty members. The mutators are split by Kind into one
 * sector-type mutator and the remaining quirks.
 */
using Newtonsoft.Json;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Things.Maps.Generation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.General.GameData.Seeds {
    [Serializable]
    public class SectorSpec {
        [JsonProperty] public string Seed { get; private set; }
        [JsonProperty] public long GameSeed { get; private set; }
        /// <summary>
        /// Json.NET runs this initializer, so 1 survives only when the JSON has no SeedVersion; the
        /// numeric-seed constructor sets 3.
        /// </summary>
        [JsonProperty] public int SeedVersion { get; private set; } = 1;
        [JsonProperty] public bool KnownSeed { get; private set; }
        [JsonProperty] private List<MutatorSpec> _mutators = new List<MutatorSpec>();
        [JsonIgnore] public IReadOnlyList<MutatorSpec> Mutators => _mutators;
        [JsonProperty] public int SectorTypeIndex { get; private set; } = -1;

        private SectorSpec() { } // For deserialization

        public SectorSpec(long gameSeed) {
            GameSeed = gameSeed;
            Seed = "XXX-XXXXXXXX";
            SectorTypeIndex = -1;
            KnownSeed = false;
            SeedVersion = 3;
        }

        /// <summary>
        /// Each key must be present and hold exactly the runtime type cast to here, or the lookup
        /// or cast throws.
        /// </summary>
        public SectorSpec(IDictionary<object, object> dict, bool knownSeed) {
            Seed = (string)dict["seed"];
            SeedVersion = (int)dict["seed_version"];
            KnownSeed = knownSeed;
            SectorTypeIndex = (int)dict["sector_type_index"];

            // The numeric seed may arrive from Python as a big integer.
            var numericSeedValue = dict["numeric_seed"];
            if (numericSeedValue is System.Numerics.BigInteger val) {
                // The explicit cast throws OverflowException when the value lies outside the long
                // range.
                GameSeed = (long)val;
            } else if (numericSeedValue is long lo) {
                GameSeed = lo;
            } else {
                throw new ArgumentException($"Unrecognized type in 'numeric_seed': {numericSeedValue.GetType()}");
            }

            _mutators = ((IList<object>)dict["mutators"]).Cast<IDictionary<object, object>>()
                .Select(MutatorSpec.From).ToList();
        }

        [JsonIgnore]
        public MutatorSpec? SectorTypeMutator => Mutators.FirstOrDefault(m => m.Kind == "sector_type");
        [JsonIgnore]
        public IEnumerable<MutatorSpec> Quirks => Mutators.Where(m => m.Kind != "sector_type");
    }
}
