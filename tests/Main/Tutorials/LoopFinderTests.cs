/*
 * Checks LoopFinder on small hand-built maps. A PlanetPattern lists slots, each wanting one planet
 * kind and connections to earlier slots, and the finder assigns one ILoopElement to every slot.
 * The elements here are points that connect to anything within distance 3, and the planet kinds
 * are read from minimal sheet rows. The tests cover matching, reach, elements without a kind,
 * crossing connections and close matches that leave one slot empty.
 */
using System.Collections.Generic;
using System.Linq;
using Dorsadex;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Planets;
using Slipways.Main.Tutorials.LoopFinding;
using UnityEngine;
using Xunit;

namespace Tests.Main.Tutorials
{
    public class LoopFinderTests
    {
        /// <summary>A "Planet Types" sheet row holding just what the row reader needs.</summary>
        private class KindRow : IDataRow
        {
            private readonly Dictionary<string, string> _cells;

            public KindRow(string id) => _cells = new Dictionary<string, string>
            {
                ["ID"] = id, ["Name"] = id, ["Engine"] = "none", ["Color 1"] = "#112233", ["Color 2"] = "#445566",
            };

            public bool Has(string column) => _cells.ContainsKey(column);
            /// <summary>
            /// Columns not set read as null instead of throwing, matching what Has reports.
            /// </summary>
            public string this[string column] => _cells.TryGetValue(column, out var value) ? value : null;
            public string ErrorContext(string column) => column;
            public void OverrideID(string newID) => _cells["ID"] = newID;
        }

        /// <summary>An unsettled planet that connects to anything within reach 3.</summary>
        private class Element : ILoopElement
        {
            public Vector2 Position { get; }
            private readonly PlanetKind _kind;

            public Element(float x, float y, PlanetKind kind)
            {
                Position = new Vector2(x, y);
                _kind = kind;
            }

            public PlanetKind GetPlanetKind() => _kind;
            public IndustryKind GetPlanetIndustry() => null;
            /// <summary>
            /// Ignores the connection kind: distance alone decides, so 3 apart connects and
            /// anything farther doesn't.
            /// </summary>
            public bool ConnectsTo(IConnectionKind kind, ILoopElement other) => (other.Position - Position).magnitude <= 3f;
        }

        /// <summary>
        /// Four distinct kinds, so each slot has exactly one element it could take.
        /// </summary>
        private static readonly PlanetKind Jungle = Kind("jungle"), Ice = Kind("ice"), Arid = Kind("arid"), Lava = Kind("lava");

        private static PlanetKind Kind(string id) => PlanetKind.CreateRowReader(null)(new KindRow(id));

        /// <summary>
        /// conns names the earlier slots this one must connect to; the slot offers its kind with
        /// "industry".
        /// </summary>
        private static PatternPlanet Slot(int id, PlanetKind kind, params int[] conns) =>
            new PatternPlanet { id = id, options = { (kind.ID, "industry") }, conns = conns.ToList() };

        /// <summary>
        /// Slot 2 links to both 0 and 1, closing the triangle.
        /// </summary>
        private static PlanetPattern Triangle() =>
            new PlanetPattern(Slot(0, Jungle), Slot(1, Ice, 0), Slot(2, Arid, 0, 1));

        /// <summary>A four-cycle 0-1-2-3-0.</summary>
        private static PlanetPattern Ring() =>
            new PlanetPattern(Slot(0, Jungle), Slot(1, Ice, 0), Slot(2, Arid, 1), Slot(3, Lava, 2, 0));

        [Fact]
        public void EachSlotGetsAnElementOfItsKindInReachOfItsConnections()
        {
            var a = new Element(0, 0, Jungle);
            var b = new Element(2, 0, Ice);
            // Distances are a–b 2, a–c and b–c √5 ≈ 2.24, all within reach 3.
            var c = new Element(1, 2, Arid);

            // The list is given in reverse, showing the assignment follows kind and reach, not
            // list order.
            var loop = new LoopFinder().LookForPattern(null, Triangle(), new List<ILoopElement> { c, b, a });

            Assert.NotNull(loop);
            Assert.Same(a, loop.assignments[0]);
            Assert.Same(b, loop.assignments[1]);
            Assert.Same(c, loop.assignments[2]);
        }

        [Fact]
        public void AnElementOutOfReachOfItsConnectionsFillsNoSlot()
        {
            // (10, 10) lies more than 12 from both other elements, far beyond reach 3, so slot 2
            // can't be filled.
            var elements = new List<ILoopElement> { new Element(0, 0, Jungle), new Element(2, 0, Ice), new Element(10, 10, Arid) };

            Assert.Null(new LoopFinder().LookForPattern(null, Triangle(), elements));
        }

        [Fact]
        public void ElementsWithoutAPlanetKindAreLeftOut()
        {
            // An element without a kind matches no slot, so slot 2 stays empty and no loop comes
            // back.
            var elements = new List<ILoopElement> { new Element(0, 0, Jungle), new Element(2, 0, Ice), new Element(1, 2, null) };

            Assert.Null(new LoopFinder().LookForPattern(null, Triangle(), elements));
        }

        [Fact]
        public void AnAssignmentWhoseConnectionsCrossIsRejected()
        {
            // 0-1 and 2-3 are the square's diagonals.
            var elements = new List<ILoopElement>
            {
                new Element(0, 0, Jungle), new Element(2, 2, Ice), new Element(2, 0, Arid), new Element(0, 2, Lava),
            };

            // Each link is within reach, the diagonals being 2√2 ≈ 2.83, so only the crossing of
            // 0-1 and 2-3 makes this fail.
            Assert.Null(new LoopFinder().LookForPattern(null, Ring(), elements));
        }

        [Fact]
        public void TheSameElementsAroundTheSquareFormTheRing()
        {
            // Around the square every link is a side of length 2, and none cross.
            var elements = new List<ILoopElement>
            {
                new Element(0, 0, Jungle), new Element(2, 0, Ice), new Element(2, 2, Arid), new Element(0, 2, Lava),
            };

            var loop = new LoopFinder().LookForPattern(null, Ring(), elements);

            Assert.NotNull(loop);
            Assert.Equal(4, loop.assignments.Count);
        }

        [Fact]
        public void ACloseMatchFillsAllButTheLastSlot()
        {
            var finder = new LoopFinder();
            var output = new List<Dictionary<int, ILoopElement>>();
            var elements = new List<ILoopElement> { new Element(0, 0, Jungle), new Element(2, 0, Ice) };

            // Only slot 2's Arid element is missing; starting from an empty assignment, the finder
            // puts each partial match into output and returns how many it found.
            var count = finder.LookForCloseMatches(null, Triangle(), elements, new Dictionary<int, ILoopElement>(), output);

            Assert.Equal(1, count);
            Assert.Equal(new[] { 0, 1 }, output.Single().Keys.OrderBy(k => k));
        }
    }
}
