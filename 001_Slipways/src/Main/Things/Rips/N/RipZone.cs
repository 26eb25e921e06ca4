/*
 * Describes a named region as a list of conditions, each requiring a point to lie on a given side
 * of a set of rips. RipZones evaluates these conditions to place points in zones. A zone counts as
 * unlocked if it was flagged from the start or while at least one model is registered as an
 * unlocker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Models;

namespace Slipways.Main.Things.Rips.N {
    public class RipZone {
        public struct ZoneCondition {
            public HashSet<int> ripIndices;
            public RipSide side;
        }

        private RipZones _owner;
        private List<ZoneCondition> _conditions = new List<ZoneCondition>();

        public string Name { get; }
        
        public IReadOnlyList<ZoneCondition> Conditions => _conditions;

        public bool UnlockedFromTheStart { get; private set; }

        public bool Unlocked => UnlockedFromTheStart || _unlockedBy.Count > 0;

        /// <summary>
        /// This is a list, so a model added twice needs two removals before it stops unlocking the
        /// zone.
        /// </summary>
        private List<IModel> _unlockedBy = new List<IModel>();

        public RipZone(RipZones owner, string name) {
            _owner = owner;
            Name = name;
        }

        public RipZone On(RipSide side, params RipDefinition[] rips) {
            // Rips are stored as their positions in the manager's RipDefinitions, and a rip
            // missing from that list maps to -1.
            var indices = rips.Select(r => _owner.ParentModel.RipDefinitions.IndexOf(r)).ToArray();
            return On(side, indices);
        }

        public RipZone On(RipSide side, params int[] ripIndices) {
            _conditions.Add(new ZoneCondition() { ripIndices = ripIndices.ToSet(), side = side });
            return this;
        }

        public void UnlockFromTheStart() {
            UnlockedFromTheStart = true;
        }

        public void AddUnlocker(IModel model) {
            _unlockedBy.Add(model);
        }

        public void RemoveUnlocker(IModel model) {
            _unlockedBy.Remove(model);
        }
    }
}
