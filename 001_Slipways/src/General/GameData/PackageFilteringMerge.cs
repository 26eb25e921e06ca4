using System.Collections.Generic;
using System.Linq;

namespace Slipways.General.GameData {
    public static partial class PackageFiltering {
        /// <summary>
        /// Reads the list variable of that name from each package in order and merges them into one
        /// list of values. An entry is a plain string, or a value with filters ("lang('german') /
        /// 'texts.xls'"); it is kept when every variant its filters require is enabled, or with
        /// MustExactlyMatchFilters when its filters are exactly the enabled ones (so unfiltered
        /// entries drop out). An entry with a key replaces the earlier entry of that key in place,
        /// so a later package can override a single item. With ResolveAsPackagePaths each value is
        /// turned into a path from its own package's folder.
        /// </summary>
        public static IEnumerable<string> ReadMergedList(
            IEnumerable<GamePackage> packages, IReadOnlyCollection<string> enabledVariants, string listName,
            Flags flags = Flags.Defaults
        ) {
            var enabled = new HashSet<string>(enabledVariants);
            var values = new List<string>();
            var keyed = new Dictionary<string, int>();

            foreach (var package in packages) {
                foreach (var item in package.GetListVariable<object>(listName)) {
                    var entry = item as Entry ?? (item is string text ? new Entry(text) : null);
                    if (entry?.Value == null) continue;

                    var required = new HashSet<string>(entry.RequiredVariants);
                    bool matches = flags.HasFlag(Flags.MustExactlyMatchFilters)
                        ? required.SetEquals(enabled)
                        : required.IsSubsetOf(enabled);
                    if (!matches) continue;

                    var value = flags.HasFlag(Flags.ResolveAsPackagePaths) ? package.ResolvePath(entry.Value) : entry.Value;
                    if (entry.Key != null && keyed.TryGetValue(entry.Key, out var index)) {
                        values[index] = value;
                        continue;
                    }
                    if (entry.Key != null) keyed[entry.Key] = values.Count;
                    values.Add(value);
                }
            }
            return values;
        }
    }
}
