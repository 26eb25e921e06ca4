/*
 * Adapts a generation-time MapSignal to the ILoopElement interface, so the LoopFinder can search
 * among signals. It defers to the MapGenerator to decide whether two signals could be linked.
 */
using Slipways.Main.Tutorials.LoopFinding;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Connections;
using UnityEngine;
using Slipways.Main.Things.Planets;

namespace Slipways.Main.Things.Maps.Generation
{
    public class LoopSignal : ILoopElement
    {
        MapGenerator _generation;
        MapSignal _signal;

        public MapSignal Signal => _signal;

        public LoopSignal(MapGenerator generation, MapSignal signal)
        {
            _generation = generation;
            _signal = signal;
        }

        public Vector2 Position => _signal.Position;

        public PlanetKind GetPlanetKind()
        {
            string contents = _signal.Contents;
            if (!contents.StartsWith("planet.")) return null;
            // Strips the seven-character "planet." prefix, so "planet.X" looks up kind "X".
            string kindID = contents.Substring(7);
            return Slipways.General.GameData.StackedDataDriven<PlanetKind>.All[kindID];
        }

        public IndustryKind GetPlanetIndustry()
        {
            return null;
        }

        /// <summary>
        /// The connection kind is ignored, and other must also be a LoopSignal; only range and
        /// obstruction decide.
        /// </summary>
        public bool ConnectsTo(IConnectionKind kind, ILoopElement other)
        {
            LoopSignal otherSignal = (LoopSignal)other;
            return _generation.IsConnectionPossible(_signal, otherSignal._signal);
        }
    }
}
