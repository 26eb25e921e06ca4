/*
 * Holds the zones of a RipManager in the order they were added. ZoneForPoint returns the first
 * zone whose conditions all hold for a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using UnityEngine;

namespace Slipways.Main.Things.Rips.N {
    [Transient]
    public class RipZones : Element<RipManager> {
        private List<RipZone> _zones = new List<RipZone>();

        public RipZone AddZone(string name) {
            var zone = new RipZone(this, name);
            _zones.Add(zone);
            return zone;
        }

        public bool UsedInThisScenario() => _zones.Count > 0;

        /// <summary>
        /// Throws InvalidOperationException when no zone has that name.
        /// </summary>
        public RipZone ZoneByName(string name) => _zones.First(z => z.Name == name);

        public RipZone ZoneForPoint(Vector2 point) {
            // Side lookups go through the DefaultDict, whose factory calls WhichSideOfRip for a
            // condition's rip set.
            var sides = new DefaultDict<HashSet<int>, RipSide>(ripSet => ParentModel.WhichSideOfRip(ripSet, point));
            foreach (var zone in _zones) {
                // A zone with no conditions matches every point, so its position in the list
                // matters.
                var conditionsMatch = zone.Conditions.All(cond => sides[cond.ripIndices] == cond.side);
                if (conditionsMatch) {
                    return zone;
                }
            }

            // Throws when no zone matches.
            throw new InvalidOperationException($"Could not find a matching zone for point {point}.");
        }
    }
}
