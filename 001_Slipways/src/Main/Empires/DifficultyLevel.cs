/*
 * Represents a game difficulty as a string ID that is serialized to JSON, with display names and a
 * variant key built from that ID. A static name-to-rank table gives each ID an ordinal, which
 * drives CompareTo so levels sort from easiest to hardest, while equality and hashing use the ID
 * string alone. Two fixed arrays list the levels offered in normal and in ranked play.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Newtonsoft.Json;
using Slipways.General.Localizations;

namespace Slipways.Main.Empires
{
    [System.Serializable]
    public class DifficultyLevel : System.IComparable<DifficultyLevel>, System.IComparable
    {
        /// <summary>
        /// Ranks used by Ordinal and FromOrdinal; a larger value means harder, following the order
        /// of BasicLevels.
        /// </summary>
        private static readonly Dictionary<string, int> NameToOrdinal = new Dictionary<string, int>()
        {
            {"sandbox", 0},
            {"forgiving", 0},
            {"reasonable", 1},
            {"challenging", 2},
            {"tough", 3}
        };

        private static readonly Dictionary<int, string> OrdinalToName = NameToOrdinal.Invert();

        [JsonProperty] public string ID { get; private set; }
        
        [JsonIgnore] public string VariantName => "difficulty:" + ID;
        [JsonIgnore] public string LName => Localization.L("difficulty." + ID);
        [JsonIgnore] public LocalizedString LSName => Localization.LS("difficulty." + ID);
        
        /// <summary> Ordinal value for comparing levels. </summary>
        [JsonIgnore] public int Ordinal => NameToOrdinal.GetOr(ID, -1);

        private DifficultyLevel()
        {
        }

        public DifficultyLevel(string id)
        {
            ID = id;
        }

        public static readonly DifficultyLevel[] BasicLevels =
        {
            new DifficultyLevel("forgiving"),
            new DifficultyLevel("reasonable"),
            new DifficultyLevel("challenging"),
            new DifficultyLevel("tough"),
        };

        public static readonly DifficultyLevel[] ForRanked =
        {
            new DifficultyLevel("reasonable"),
            new DifficultyLevel("tough"),
        };

        /// <summary>
        /// Builds a new instance from the inverted table; for example, 2 yields the level with ID
        /// challenging.
        /// </summary>
        public static DifficultyLevel FromOrdinal(int ordinal)
        {
            return new DifficultyLevel(OrdinalToName[ordinal]);
        }

        public override string ToString()
        {
            return $"DifficultyLevel({ID})";
        }

        protected bool Equals(DifficultyLevel other)
        {
            return other.ID == ID;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so a subclass instance never equals a base instance
            // even when the IDs match.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((DifficultyLevel) obj);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        
        /// <summary>
        /// Orders by Ordinal: tough (3) against reasonable (1) gives a positive result. An ID
        /// missing from the table ranks -1, below every listed level, and a null other sorts first.
        /// </summary>
        public int CompareTo(DifficultyLevel other)
        {
            if (ReferenceEquals(this, other)) return 0;
            if (ReferenceEquals(null, other)) return 1;
            return Ordinal.CompareTo(other.Ordinal);
        }

        public int CompareTo(object obj)
        {
            // Null sorts before any level, and an argument that is not a level throws instead of
            // returning an order.
            if (ReferenceEquals(null, obj)) return 1;
            if (ReferenceEquals(this, obj)) return 0;
            return obj is DifficultyLevel other
                ? CompareTo(other)
                : throw new System.ArgumentException($"Object must be of type {nameof(DifficultyLevel)}");
        }
    }
}
