/*
 * Keeps the map's undiscovered signals in a list plus a position index, and reveals them as fog
 * lifts. GenerateAsynchronously runs the MapGenerator until it accepts a map, and FinishGeneration
 * then scales positions, spawns scripts, builds the index and adds the starting wormhole. On
 * restore the same setup runs on the saved list. After that, signals leave the list when a fog
 * remover discovers them or when they are shown directly, which issues ShowSignal commands.
 * HideSignal turns a potential back into a signal. _signals and _signalsByPosition are shared
 * state, and most methods update both together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Debugging;
using Slipways.General;
using static Slipways.General.G;
using Slipways.General.GameData.Seeds;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Maps.Generation;
using Slipways.Main.Things.Maps.Views;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Wormholes;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Main.Things.Maps
{
    [SpawnsView(typeof(VMap))]
    public class Map : Model
    {
        /// <summary>
        /// Signals not yet revealed; removed when shown and re-added when a potential is hidden
        /// again.
        /// </summary>
        [Saved] private List<MapSignal> _signals;
        private List<GenerationZone> _zones;
        
        /// <summary>
        /// Built only in InitializeAndIndexSignals and replaced in Clear, so it is null until
        /// FinishGeneration or a restore has run.
        /// </summary>
        private SpatialIndex<MapSignal> _signalsByPosition;
        
        /// <summary>
        /// Read once at creation; FinishGeneration multiplies every generated position by it.
        /// </summary>
        [Saved]
        public float DistanceScale { get; private set; }
        
        public IReadOnlyList<GenerationZone> Zones => _zones;
        public IReadOnlyList<MapSignal> Signals => _signals;

        protected override void OnCreate()
        {
            DistanceScale = World.Only<ConstantRegistry>().Float("distance.scale");
        }

        protected override void OnRestore()
        {
            // Script objects and the spatial index are built by InitializeAndIndexSignals, so a
            // restored map needs this before SignalAt, SignalsWithin or discovery can work.
            InitializeAndIndexSignals();
        }
        
        /// <summary>
        /// Generates a new map, independent from the world. When the method completes, the map is ready to be
        /// finished up with <see cref="FinishGeneration"/>.
        /// </summary>
        public void GenerateAsynchronously()
        {
            SectorSpec spec = World.Only<Empire>().GameConfig.Sector;
            Debug.Log("Starting map generation, seed: " + spec.Seed);
            
            var generator = new MapGenerator(World, spec.GameSeed, spec.SeedVersion);
            // Hands the generator to MapSetup trigger handlers under the key "generation" before
            // any Generate call.
            World.Only<Triggering>().Activate(global::Slipways.Main.Empires.Triggers.Trigger.MapSetup, "generation", generator);
            Timing.Time("generation", () =>
            {
                Scripting.RunGuarded(() =>
                {
                    int rejections = 0;

                    // Runs only while no signals exist, so calling this on a map that already has
                    // signals generates nothing.
                    while (_signals == null)
                    {
                        _signals = generator.Generate();
                        
                        if (_signals == null)
                        {
                            // Generate returns null for a rejected map. Because of the
                            // post-increment, the old count is compared: 21 rejections are
                            // tolerated and the 22nd throws.
                            if (rejections++ > 20)
                            {
                                throw new TimeoutException("Too many map rejections, unable to generate a correct map.");
                            }
                            
                            Debug.Log("Map rejected.");
                        }
                        else
                        {
                            // Zones are copied only from the accepted attempt.
                            _zones = generator.Zones.ToList();
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Scales the map, spawns a wormhole, initiates scripting and triggers <see cref="Trigger.MapGenerated"/>.
        /// </summary>
        public void FinishGeneration()
        {
            // Scaling happens in place before indexing, e.g. (1, 2) with scale 3 becomes (3, 6);
            // each call multiplies again.
            _signals.ForEach(s => s.Position *= DistanceScale);
            InitializeAndIndexSignals();

            // The wormhole is added before MapGenerated fires, and handlers of that trigger can
            // discard it, hence the WasDiscarded check.
            var wormhole = World.Add(new Wormhole(Vector2.zero));
            World.Only<Triggering>().Activate(global::Slipways.Main.Empires.Triggers.Trigger.MapGenerated);

            if (!wormhole.WasDiscarded)
            {
                World.Only<FogOfWar>().ImmediateDiscover(wormhole);
            }
        }

        private void InitializeAndIndexSignals()
        {
            var scripting = Services.Get<ScriptingService>();

            foreach (var signal in _signals)
            {
                // Only signals with script text get a script object; initializeSignal is optional
                // on it.
                if (signal.Script != null)
                {
                    signal.SpawnScript(scripting);
                    signal.ScriptObject?.initializeSignal?.Invoke(signal);
                }
            }
            
            _signalsByPosition = new SpatialIndex<MapSignal>(2f, sig => sig.Position);
            _signalsByPosition.AddAll(_signals);
        }

        public MapSignal SignalAt(Vector2 position)
        {
            // Looks only within 0.01 units and returns the closest match, or the default when none
            // is that near.
            return _signalsByPosition.WithinRangeFromPoint(position, 0.01f)
                .MinByOrDefault(sig => (sig.Position - position).sqrMagnitude);
        }

        public IEnumerable<MapSignal> SignalsWithin(Vector2 position, float maxDistance)
        {
            return _signalsByPosition.WithinRangeFromPoint(position, maxDistance);
        }
        
        public void Clear()
        {
            // Every potential in the world is discarded along with the signal list.
            World.All<Potential>().ToList().ForEach(p => p.Discard());
            // The spatial index is cleared as well, so SignalAt and SignalsWithin no longer
            // return signals that were cleared.
            _signals.Clear();
            _signalsByPosition = new SpatialIndex<MapSignal>(2f, sig => sig.Position);
        }

        public void ClearSignalsOnly()
        {
            _signals.Clear();
        }

        public void DiscoverAll()
        {
            var ci = World.Only<CommandIssuer>();

            foreach (var signal in _signals)
            {
                // Shown with no responsible command; the list is emptied afterwards rather than
                // during the loop.
                ci.Issue(new ShowSignal(World, signal, null));
            }
            
            _signals.Clear();
        }

        public void DiscoverSignals(IFogRemover remover, Vector2 center, float radius, ICommand responsibleCommand)
        {
            var ci = World.Only<CommandIssuer>();
            // Nothing is discovered while commands are being reverted.
            if (ci.IsReverting) return;
            
            // Snapshotted with ToArray because the loop removes from the index it iterates. The
            // range query only narrows candidates; the remover decides each one.
            foreach (var signal in _signalsByPosition.WithinRangeFromPoint(center, radius).ToArray())
            {
                if (remover.IsPointDiscovered(signal.Position, radius))
                {
                    _signals.Remove(signal);
                    _signalsByPosition.Remove(signal);
                    ci.Issue(new ShowSignal(World, signal, responsibleCommand));
                }
            }
            
            // Fires even when no signal was discovered.
            World.Only<Triggering>().Activate(
                global::Slipways.Main.Empires.Triggers.Trigger.DiscoveringRegion, 
                "remover", remover,
                "center", center,
                "radius", radius,
                "command", responsibleCommand);
        }

        public void HideFoggedSignals()
        {
            var fow = World.Only<FogOfWar>();
            
            // ToArray fixes the set before HideSignal discards potentials.
            foreach (var potential in World.All<Potential>().Where(p => fow.PresentAt(p.Position)).ToArray())
            {
                HideSignal(potential);
            }
        }

        public void HideSignal(Potential potential)
        {
            if (potential.WasDiscarded)
            {
                // signal already exists say as a potential, discarding this
                World.Only<NodeIndexer>().PotentialsWithin(potential.Position, 0.01f)
                    .FirstOrDefault(p => p.Signal == potential.Signal)
                    ?.Discard();
            }
            else
            {
                potential.Discard();
            }

            // The signal keeps its existing script object; no new one is spawned here.
            MapSignal signal = potential.Signal;
            _signals.Add(signal);
            _signalsByPosition.Add(signal);
            // As in initialization, a script object with no initializeSignal is skipped.
            signal.ScriptObject?.initializeSignal?.Invoke(signal);
        }

        public void AddSignal(MapSignal signal)
        {
            _signals.Add(signal);
            _signalsByPosition.Add(signal);
            
            if (signal.Script != null)
            {
                signal.SpawnScript(Services.Get<ScriptingService>());
            }
            
            signal.ScriptObject?.initializeSignal?.Invoke(signal);
            
            // A signal added outside fog is shown at once.
            if (!World.Only<FogOfWar>().PresentAt(signal.Position))
            {
                World.Only<CommandIssuer>().Issue(new ShowSignal(World, signal, null));
            }
        }

        public void RemoveSignal(MapSignal signal)
        {
            _signals.Remove(signal);
            _signalsByPosition.Remove(signal);
        }
    }
}
