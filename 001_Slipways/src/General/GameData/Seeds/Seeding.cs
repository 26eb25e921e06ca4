/*
 * Wraps a script object obtained by running "Seeds()" and exposes sector types, available quirks
 * and seed generation to the game. OnInitialize must run before RefreshData, which fills the
 * caches that the lookup methods read. Until then those methods have no data. Static helpers
 * convert a normalized map position into an angle and a seed-space distance, pack those into a
 * long seed with random low bits, and unpack a seed back into a position. These conversions
 * round-trip only up to the 13-bit and 11-bit quantization.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts.Compat;
using UnityEngine;

#nullable disable

namespace Slipways.General.GameData.Seeds
{
    // Wraps all scriptable seed operations.
    [Transient]
    public class Seeding : Model
    {
        public const int CurrentVersion = 3;

        private Script _script;
        private Dictionary<int, SectorType> _knownSectorTypes;
        private List<MutatorSpec> _knownQuirks;

        // Position at which the galaxy border is located, along any given direction, normalized between 0 and 1.
        private const float MinimumDistance = 0.25f;
        private const float MaximumDistance = 0.97f;
        /// <summary>
        /// Keeps seed distances just below 1 so they fit 11 bits: distance 1.0 becomes 0.99999, and
        /// floor(0.99999 * 2048) is 2047. Without it the value would be 2048, which spills into bit
        /// 24, the lowest angle bit.
        /// </summary>
        private const float FudgeFactor = 0.99999f;

        protected override void OnInitialize()
        {
            // Initialize our script
            var scriptObject = G.Scripting.RunCommand("Seeds()");
            // RefreshData and every seed method use this _script.
            _script = G.Scripting.SetupMethodAccess(new Script(), scriptObject);
        }

        public void RefreshData()
        {
            // refresh is invoked only when the script provides it.
            _script?.refresh?.Invoke();
            // ToDictionary throws if two sector types report the same SeedIndex.
            _knownSectorTypes = _script!.sectorTypes()
                .OfType<IDictionary<object, object>>()
                .Select(SectorType.From)
                .ToDictionary(st => st.SeedIndex);

            _knownQuirks = _script!.uiAvailableMutators()
                .OfType<IDictionary<object, object>>()
                .Select(MutatorSpec.From)
                .OrderBy(m => m.Label.ToString())
                .ToList();
        }

        /// <summary>
        /// Returns null for an index with no known sector type.
        /// </summary>
        public SectorType? GetSectorType(int index) =>
            _knownSectorTypes.TryGetValue(index, out var type) ? type : null;

        /// <summary>
        /// If several sector types contain the position, the first one in dictionary enumeration
        /// order is returned, and null if none does.
        /// </summary>
        public SectorType? GetSectorType(Vector2 normalizedPosition) =>
            _knownSectorTypes.Values.FirstOrDefault(st => st.Contains(normalizedPosition));

        public IEnumerable<SectorType> AllSectorTypes() => _knownSectorTypes.Values;

        public IReadOnlyList<MutatorSpec> AllAvailableQuirks() => _knownQuirks;

        public MutatorSpec? QuirkById(string quirkId) => _knownQuirks.FirstOrDefault(q => q.Id == quirkId);

        public SectorSpec? SectorForSeed(string seed, bool known)
        {
            var response = _script.sectorDataFor(seed);
            // A null script response becomes a null spec instead of an exception.
            return response == null ? null : new SectorSpec(response, known);
        }

        public SectorSpec RandomSector(IDictionary<object, object>? options = null)
        {
            // With no options, an empty ShDict is passed to the script.
            options ??= new ShDict();
            var seed = _script.generateSeed(options);
            return new SectorSpec(_script.sectorDataFor(seed), false);
        }

        public SectorSpec ForceMutators(SectorSpec original, IEnumerable<string> mutatorIds)
        {
            var response = _script.forceMutators(original.Seed, mutatorIds.ToList());
            return SectorForSeed(response, false)!; // guaranteed
        }

        // Converts a normalized position UV position into an angle (normalized to [0, 1)), and a normalized distance 
        // relative to the galaxy boundary (of which seeding is allowed, normalized to [0, 1]).
        public static (float, float) NormalizedPositionToAngleDistance(Vector2 norm)
        {
            // Atan2 divided by 2π gives a value in [-0.5, 0.5], and subtracting its floor wraps it
            // to [0, 1). For example, (0, -0.25) gives -0.25, which becomes 0.75.
            var rawAngle = Mathf.Atan2(norm.y, norm.x) / (2 * Mathf.PI);
            var angle = rawAngle - Mathf.Floor(rawAngle);
            // Normalized positions span -0.5 to 0.5, so doubling maps the map edge to 1.
            // InverseLerp then maps the band 0.25 to 0.97 onto 0 to 1, so a distance of 0.61 gives
            // 0.5.
            var distance = Mathf.Clamp01(norm.magnitude * 2f);
            var seedSpace = Mathf.Clamp01(Mathf.InverseLerp(MinimumDistance, MaximumDistance, distance));
            seedSpace *= FudgeFactor;
            return (angle, seedSpace);
        }

        // Seed layout:
        // Bits 24-36: Galaxy Angle              (13 Bits)
        // Bits 13-23: Galaxy Space Distance     (11 Bits)
        // Bits 0-12:  Random bits               (13 Bits)
        // Readers should unpack values and normalize them to [0, 1].
        public static long AngleDistanceToSeed(float galaxyAngle, float galaxyDistance)
        {
            // Wrapping the angle again makes inputs outside [0, 1) valid. An angle of 0.75 gives
            // 6144 and a distance of 0.5 gives 1024; the low segment comes from
            // Randomness.Long(8192).
            long leftSegment = Mathf.FloorToInt((galaxyAngle - Mathf.Floor(galaxyAngle)) * 8192);
            long middleSegment = Mathf.FloorToInt(Mathf.Clamp01(galaxyDistance) * 2048);
            long rightSegment = Randomness.Long(8192);
            return (leftSegment << 24) | (middleSegment << 13) | rightSegment;
        }

        public static (float, float) SeedToAngleDistance(long seed)
        {
            // The masks keep 13 and 11 bits and discard the random low bits. A seed packed from
            // angle 0.75 unpacks to 0.75 exactly, and distances come back rounded down to
            // multiples of 1/2048.
            var leftSegment = (seed >> 24) & 8191;
            var middleSegment = (seed >> 13) & 2047;
            float normalizedAngle = leftSegment / 8192f, normalizedDistance = middleSegment / 2048f;
            return (normalizedAngle, normalizedDistance);
        }

        // Converts a normalized angle (0-1) and a seeded galactic distance (0-1) into a normalized position vector 
        // (-0.5 to 0.5). Angle distance is scaled to map bounds, so the result may not be the actual distance.
        public static Vector2 AngleDistanceToNormalizedPosition(float angle, float seedDistance)
        {
            // Reverses the scaling in NormalizedPositionToAngleDistance. A seed distance of 0.5
            // becomes about 0.500005, lerps to about 0.61, and halves to about 0.305 in map space.
            seedDistance /= FudgeFactor;
            var distance = Mathf.Lerp(MinimumDistance, MaximumDistance, seedDistance);

            distance *= 0.5f; // map space

            // Converts the angle from turns to radians.
            var fullCircle = 2 * Mathf.PI * angle;

            return new Vector2(Mathf.Cos(fullCircle), Mathf.Sin(fullCircle)) * distance;
        }

        public static Vector2 SeedToNormalizedPosition(long seed)
        {
            var (angle, seedDistance) = SeedToAngleDistance(seed);
            return AngleDistanceToNormalizedPosition(angle, seedDistance);
        }

        // Objects constructed by scripts
        private class Script
        {
            /// <summary>
            /// Each delegate calls into the script object. refresh is invoked through a
            /// null-conditional call in RefreshData, so it may be absent.
            /// </summary>
            public Func<IDictionary<object, object>, string> generateSeed;
            public Func<string, IDictionary<object, object>> sectorDataFor;

            public Func<IList> sectorTypes;
            public Func<IList> uiAvailableMutators;
            [OptionalRule] public Action refresh;
            [OptionalRule] public Func<string, List<string>, string> forceMutators;
        }
    }
}
