/*
 * Steps the game camera through a list of nodes named by a slash-separated spec string, one node
 * per call. The list is rebuilt and reordered only when the spec differs from the previous call;
 * otherwise an index advances and wraps round. Each step raises JumpedTo with the node and then
 * asks the parent camera to jump to the node's position plus an optional offset. The list is
 * ordered as a greedy nearest-neighbour chain, so consecutive jumps tend to be short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Slipways.General.GameData;
using Slipways.Main.Things.GameCameras.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Structures;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras
{
    [SpawnsView(typeof(VCameraCycler))]
    public class CameraCycler : Element<GameCamera>
    {
        public static class Events {
            public static readonly Event<INode> JumpedTo = new("JumpedTo");
        }

        /// <summary>
        /// Spec from the previous call. Repeated calls with the same spec step through one snapshot
        /// of the world, even if matching nodes appear or disappear in the meantime.
        /// </summary>
        private string _lastList;
        private List<INode> _listItems;
        private int _indexInList;
        
        public void CycleThrough(string listType, Vector2? offsetV = null) {
            if (listType != _lastList) {
                _lastList = listType;
                _listItems = OrderSensibly(ListToItems(listType));
                // Starts at -1 so that the first increment below lands on index 0.
                _indexInList = -1;
            }

            // An empty list raises no event and makes no jump.
            if (_listItems.Count == 0) return;
            
            // With three items, successive calls give indices 0, 1, 2, 0, and so on.
            _indexInList = (_indexInList + 1) % _listItems.Count;
            var offset = offsetV ?? Vector2.zero;
            var item = _listItems[_indexInList];
            Trigger(Events.JumpedTo, item);
            ParentModel.JumpTo(item.Position + offset);
        }

        /// <summary>
        /// The first segment picks the source and later segments are its arguments. For example,
        /// "planets_of_kind/K/lv=2" yields planets of kind K at level 2. A spec missing its second
        /// segment throws when parts[1] is read.
        /// </summary>
        private IEnumerable<INode> ListToItems(string listSpec) {
            var parts = listSpec.Split('/');
            if (parts[0] == "planets_of_kind") {
                var kindName = parts[1];
                var kind = StackedDataDriven<PlanetKind>.All[kindName];
                var items = World.All<Planet>().Where(p => p.Kind == kind);
                items = ApplyFilters(items, parts.Skip(2));

                return items;
            }

            if (parts[0] == "all_planets") {
                var items = World.All<Planet>();
                items = ApplyFilters(items, parts.Skip(1));
                return items;
            }

            if (parts[0] == "structures_of_kind") {
                var kindName = parts[1];
                var kind = StackedDataDriven<StructureKind>.All[kindName];
                return World.All<Structure>().Where(s => s.Kind == kind);
            }
            
            if (parts[0] == "labs") {
                var kind = StackedDataDriven<StructureKind>.All["lab"];
                // Keeps only labs whose first need with a null AskingFor was met by something with
                // an ID equal to the second segment. Labs with no such need, or an unmet one,
                // produce null and are dropped.
                return World.All<Structure>().Where(s => s.Kind == kind).Where(lab => lab.Needs.FirstOrDefault(n => n.AskingFor == null)?.MetWith?.ID == parts[1]);
            }

            throw new ArgumentException("Cannot cycle through unknown list: " + listSpec);
        }

        /// <summary>
        /// Filters narrow the sequence in order and stay lazy until enumerated. Any filter not
        /// starting with "lv=" is ignored, and a non-integer level makes int.Parse throw.
        /// </summary>
        private IEnumerable<Planet> ApplyFilters(IEnumerable<Planet> enumerable, IEnumerable<string> filters) {
            foreach (var filter in filters) {
                if (filter.StartsWith("lv=")) {
                    var level = int.Parse(filter.Substring("lv=".Length));
                    enumerable = enumerable.Where(p => p.Level == level);
                }
            }

            return enumerable;
        }

        /// <summary>
        /// Turning the input into a set drops duplicates. The first node taken from the set becomes
        /// the start, and each further node is the remaining one closest to the last one added.
        /// This takes O(n²) distance checks.
        /// </summary>
        private List<INode> OrderSensibly(IEnumerable<INode> models) {
            var set = models.ToSet();
            var list = new List<INode>();
            if (set.Count == 0) return list;
            list.Add(set.First());
            set.Remove(list[0]);

            while (set.Count > 0) {
                var previous = list[^1];
                var previousPos = previous.Position;
                // Squared distance gives the same nearest node as true distance without a square
                // root.
                var closest = set.MinBy(candidate => (previousPos - candidate.Position).sqrMagnitude);
                list.Add(closest);
                set.Remove(closest);
            }

            return list;
        }
    }    
}
