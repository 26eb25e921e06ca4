using Meve.Randomizing;
using Meve.Worlds;
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General;
using Meve.Collections;
using Slipways.Main.Indexing;
using Slipways.General.Data;
using Slipways.Main.Things.Planets;
using Slipways.Main.Tutorials.LoopFinding;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Connections;
using Slipways.General.Maths;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Main.Things.Maps.Generation
{
    using static ScriptHelpers;

    /// <summary>
    /// Builds a draft star map from script-configured zones, weights, rules and refinements. The
    /// steps run in order: sizes, node types, planet types, seeds.
    /// </summary>
    public class MapGenerator
    {
        public const string StepAfterSizes = "after_sizes";
        public const string StepAfterNodeTypes = "after_node_types";
        public const string StepAfterPlanetTypes = "after_planet_types";

        private ZoneToPointGenerator.Settings _zoneSettings = new ZoneToPointGenerator.Settings();
        /// <summary>
        /// Refinements are grouped by step name and ordered by priority inside each group.
        /// </summary>
        private DefaultDict<string, SortedSet<MapRefinement>> _refinements =
            new DefaultDict<string, SortedSet<MapRefinement>>(_=>new SortedSet<MapRefinement>());
        private List<PlanetTypeAssignedCallback> _planetTypeAssignedCallbacks = new List<PlanetTypeAssignedCallback>();
        
        World _world;
        long _seed;
        int _seedVersion;
        IRNG _rng;
        AssignmentGenerator<MapSignal> _signalToSize;
        Dictionary<PotentialSize, AssignmentGenerator<MapSignal>> _nodeTypes;
        AssignmentGenerator<MapSignal> _planetTypes;

        bool _mapRejected;

        List<GenerationZone> _zones;
        public IReadOnlyList<GenerationZone> Zones => _zones;
        List<MapSignal> _signals;
        SpatialIndex<MapSignal> _spatial;

        float _slipwayRange;
        float _slipwayRangeSquared;
        float _planetObstructionRadius;

        public int SeedVersion => _seedVersion;

        public MapGenerator(World world, long seed, int seedVersion)
        {
            _world = world;
            _seed = seed;
            _seedVersion = seedVersion;
            // Every draw in Generate comes from this one seeded stream, so adding or reordering
            // draws changes every map made from a given seed.
            _rng = Randomness.SeededRNG(_seed);
            _signalToSize = new AssignmentGenerator<MapSignal>(_rng);
            _planetTypes = new AssignmentGenerator<MapSignal>(_rng);
            // Each size gets its own node type weights, but rules added through NodeRule apply to
            // all sizes.
            _nodeTypes = Sizes.ToDictionary(size=>size, size=>new AssignmentGenerator<MapSignal>(_rng));

            _slipwayRange = G.Constants.Float("slipway.range");
            // Squared once so range checks can compare squared distances without a square root.
            _slipwayRangeSquared = _slipwayRange*_slipwayRange;
            _planetObstructionRadius = G.Constants.Float("planet.obstruction.radius");
        }
        #region Py callbacks
        public void ZoneGeneration(IDictionary<object, object> settings)
        {
            FillFieldsFromPythonDict(_zoneSettings, settings);
        }

        public void SignalWeights(IDictionary<object, object> options)
        {
            _signalToSize.SetOptions(options);
        }

        public void SignalRule(AssignmentGenerator<MapSignal>.RejectionRule rule)
        {
            _signalToSize.AddRule(rule);
        }

        public void NodeWeights(string signalSize, IDictionary<object, object> options)
        {
            var size = PotentialSize.FromID(signalSize);
            _nodeTypes[size].SetOptions(options);
        }

        public void NodeRule(AssignmentGenerator<MapSignal>.RejectionRule rule)
        {
            foreach(var typeGenerator in _nodeTypes.Values)
            {
                typeGenerator.AddRule(rule);
            }
        }

        public void Refinement(string step, short priority, MapRefinementFn refinement)
        {
            if (refinement == null) throw new ArgumentException("'null' cannot be added as a refinement.");
            _refinements[step].Add(new MapRefinement(priority, refinement));
        }

        public void PlanetWeights(IDictionary<object, object> options)
        {
            _planetTypes.SetOptions(options);
        }

        public void PlanetRule(AssignmentGenerator<MapSignal>.RejectionRule rule)
        {
            _planetTypes.AddRule(rule);
        }

        public delegate void PlanetTypeAssignedCallback(MapSignal signal, string tag, MapGenerator gen);

        public void WhenPlanetTypeAssigned(PlanetTypeAssignedCallback cb)
        {
            _planetTypeAssignedCallbacks.Add(cb);
        }
        #endregion
        #region Generation helpers

        /// <summary>
        /// Seeded from the map seed and the task ID, so a script task gets the same numbers
        /// whatever the main stream has consumed.
        /// </summary>
        public IRNG RNGForTask(string taskID) => Randomness.SeededRNG(_seed,taskID);

        public IEnumerable<MapSignal> SignalsNear(Vector2 position, float range)
            => _spatial.WithinRangeFromPoint(position, range);
        public IEnumerable<MapSignal> Neighbors(MapSignal signal, float range)
            => _spatial.WithinRangeFrom(signal, range);
        public int CountNeighbors(MapSignal signal, float range, Func<MapSignal, bool> condition = null)
        {
            var neighbors = _spatial.WithinRangeFrom(signal, range);
            if (condition != null) return neighbors.Count(condition);
            else return neighbors.Count();
        }
        public int CountNeighbors(MapSignal signal, float range, string withTag)
        {
            var neighbors = _spatial.WithinRangeFrom(signal, range);
            return neighbors.Count(s=>s.Contents==withTag);
        }
        public bool HasNeighbor(MapSignal signal, float range, Func<MapSignal, bool> condition = null)
        {
            var neighbors = _spatial.WithinRangeFrom(signal, range);
            if (condition != null) return neighbors.Any(condition);
            else return neighbors.Any();
        }
        public bool HasNeighbor(MapSignal signal, float range, string withTag)
        {
            var neighbors = _spatial.WithinRangeFrom(signal, range);
            return neighbors.Any(s => s.Contents == withTag);
        }
        public double ProportionAmongNeighbors(MapSignal signal, float range, string tag)
        {
            var neighbors = _spatial.WithinRangeFrom(signal, range);
            int total = 0;
            int wTag = 0;
            foreach (var neighbor in neighbors)
            {
                if (neighbor.Contents != null) total++;
                if (neighbor.Contents == tag) wTag++;
            }
            // Neighbors with null contents are left out of the total. When none have contents,
            // this divides 0 by 0 and gives NaN.
            return (double)wTag / total;
        }

        public bool IsConnectionPossible(MapSignal s1, MapSignal s2)
        {
            var pos1 = s1.Position;
            var pos2 = s2.Position;
            
            // The cheap distance check runs first and skips the obstruction scan for pairs that
            // are out of range.
            if((pos1-pos2).sqrMagnitude>_slipwayRangeSquared)
                return false;

            // Every neighbor within range of s1 except "nothing" signals and s2 itself can block
            // the line. That includes signals whose contents are still null or only a size.
            foreach(MapSignal neighbor in Neighbors(s1, _slipwayRange))
            {
                if (neighbor.Contents == "nothing") continue;
                if (neighbor == s2) continue;
                bool seesPlanet =
                    Intersecting.SegmentIntersectsCircleLenient(
                        pos1, pos2, neighbor.Position, _planetObstructionRadius);
                if (seesPlanet) return false;
            }
            return true;
        }
        #endregion
        #region Generation State

        /// <summary>
        /// Only flags the map. Generate checks the flag after each refinement step and returns
        /// null.
        /// </summary>
        public void RejectThisMap()
        {
            _mapRejected = true;
        }

        /// <summary>
        /// The list and the spatial index must stay in step, so every signal change goes through
        /// these methods.
        /// </summary>
        public void AddSignal(MapSignal signal)
        {
            _signals.Add(signal);
            _spatial.Add(signal);
        }

        public void RemoveSignal(MapSignal signal)
        {
            _signals.Remove(signal);
            _spatial.Remove(signal);
        }

        public void AddSignals(System.Collections.IList list)
        {
            AddSignals(list.Cast<MapSignal>());
        }

        public void AddSignals(IEnumerable<MapSignal> signals)
        {
            foreach (MapSignal signal in signals)
            {
                AddSignal(signal);
            }
        }

        public void RemoveSignals(System.Collections.IList list)
        {
            RemoveSignals(list.Cast<MapSignal>());
        }

        public void RemoveSignals(IEnumerable<MapSignal> signals)
        {
            foreach (MapSignal signal in signals)
            {
                RemoveSignal(signal);
            }
        }

        public FoundLoop FindViableLoop(GenerationZone zone, float? limitToInsidePortion = null)
        {
            var available = LoopEligibleSignals(zone, limitToInsidePortion).Select(s=>new LoopSignal(this, s))
                .Cast<ILoopElement>().ToList();
            var loopfinder = _world.Only<LoopFinder>();
            return loopfinder.LookForLoop(null, available);
        }

        public LoopExtension FindExtensionForViableLoop(IRNG rng, GenerationZone zone, float? limitToInsidePortion = null)
        {
            // Only signals that already have a planet type can extend a loop.
            var available = LoopEligibleSignals(zone, limitToInsidePortion)
                .Where(s=>s.Contents.StartsWith("planet.")).Select(s => new LoopSignal(this, s))
                .Cast<ILoopElement>().ToList();
            var loopfinder = _world.Only<LoopFinder>();
            var anyPotentialConnection = loopfinder.LookForCloseMatches((IConnectionKind)null, available);
            // Shuffled with the caller's generator so the extension chosen varies from seed to
            // seed.
            rng.Shuffle(anyPotentialConnection);
            return loopfinder.FindExtension(rng, available, anyPotentialConnection);
        }

        private IEnumerable<MapSignal> LoopEligibleSignals(GenerationZone zone, float? limitToInsidePortion)
        {
            IEnumerable<MapSignal> signals = zone.Signals;
            if (limitToInsidePortion != null)
            {
                float limit = (float)limitToInsidePortion;
                // Keeps signals whose in/out factor is at most the limit, as the zone script
                // defines that factor.
                signals = signals.Where(s => zone.Spec.Shape.InOutFactor(s.Position) <= limit);
            }
            return signals;
        }
        #endregion
        #region Generation Draft

        /// <summary>
        /// This order fixes both the node type generator order and the order of random draws in
        /// Generate.
        /// </summary>
        static readonly PotentialSize[] Sizes = { PotentialSize.Big, PotentialSize.Medium, PotentialSize.Small };

        public List<MapSignal> Generate()
        {
            // SETUP -----------------------------------------------------------
            _mapRejected = false;

            // Create zones
            var zoneGenerator = new ZoneToPointGenerator(_zoneSettings);
            // Zones are rebuilt on every call, and so is the spatial index below, so the generator
            // can be run again after a rejection.
            _zones = zoneGenerator.MakeZones();

            // Generate excess points
            var points = zoneGenerator.GeneratePoints(_zones, _rng);

            // Wrap points in signals (assign tags next)
            _signals = points.Select(pt => new MapSignal(pt.point, pt.zone)).ToList();
            // This spatial index uses a cell size of 3, unlike the point placement index, which
            // uses the minimum planet distance.
            _spatial = new SpatialIndex<MapSignal>(3, signal => signal.Position);
            _spatial.AddAll(_signals);

            // Collect signals by origin zone
            foreach(var signal in _signals)
            {
                // A signal is listed only under the zone it was first credited to, even if its
                // point also counted toward other zones.
                signal.Zone.Add(signal);
            }

            // SIZE ASSIGNMENT -------------------------------------------------

            _signalToSize.Generate(_signals, this, (signal, size) =>
            {
                signal.Contents = size;
                signal.Size = PotentialSize.FromID(size);
            });
            ApplyRefinements(StepAfterSizes);
            if (_mapRejected) return null;

            // NODE TYPE ASSIGNMENT --------------------------------------------

            foreach (var signal in _signals) signal.Contents = null;
            foreach (var size in Sizes)
            {
                var ofThisSize = _signals.Where(s => s.Size == size);
                _nodeTypes[size].Generate(ofThisSize, this, (signal, type) =>
                {
                    signal.Contents = type;
                });
            }
            ApplyRefinements(StepAfterNodeTypes);
            if (_mapRejected) return null;

            // PLANET TYPE ASSIGNMENT ------------------------------------------

            var planetSignals = _signals.Where(s => s.Contents == "planet.?").ToList();
            // Planet types are assigned from the map centre outward, so rules and callbacks see
            // inner planets already typed.
            planetSignals.Sort((s1, s2) => s1.Position.sqrMagnitude.CompareTo(s2.Position.sqrMagnitude));
            _planetTypes.Generate(planetSignals, this, (signal, type) =>
            {
                signal.Contents = type;
                foreach (var cb in _planetTypeAssignedCallbacks) cb(signal, type, this);
            });
            ApplyRefinements(StepAfterPlanetTypes);
            if (_mapRejected) return null;

            // SEED ASSIGNMENT ------------------------------------------

            foreach(MapSignal signal in _signals)
            {
                // Seeds are drawn last so that refinements drawing from the stream do not shift
                // the seeds given to every signal.
                signal.Seed = _rng.RandomIntUnder(int.MaxValue);
            }

            // DONE ------------------------------------------------------------
            return _signals;
        }

        public void ApplyRefinements(string generationStep)
        {
            var refinement = _refinements[generationStep];
            foreach(var r in refinement)
            {
                r.Logic(this, _signals, _zones);
            }
        }



        public class MapRefinement : PrioritizedItem
        {
            public MapRefinementFn Logic { get; }

            public MapRefinement(short priority, MapRefinementFn logic)
                : base(priority)
            {
                Logic = logic;
            }
        }
        public delegate void MapRefinementFn(
            MapGenerator generator, List<MapSignal> signals, List<GenerationZone> zones);
        #endregion

    }
}
