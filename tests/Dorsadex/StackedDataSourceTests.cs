/*
 * Checks layering of data sources, where each later source overrides earlier ones by ID. A
 * matching ID replaces the earlier row in its position, and new IDs are added at the end. An ID
 * starting with '-' or '!' removes the earlier row, and the removal row itself still comes out. A
 * later source can define a removed ID again. Read renders each row as "ID=Value".
 */
using System.Linq;
using Dorsadex;
using Dorsadex.Stacking;
using Xunit;

namespace Tests.Dorsadex
{
    public class StackedDataSourceTests
    {
        /// <summary>
        /// A row without a Value column renders as nothing after '=', because TestRow returns null
        /// for missing columns.
        /// </summary>
        private static string[] Read(IDataSource source) =>
            DataSources.Data(source, "Things").Select(r => $"{r["ID"]}={r["Value"]}").ToArray();

        [Fact]
        public void LaterSourceReplacesARowInPlaceAndAddsNewRowsAfter()
        {
            var core = new TestSource("Things", new TestRow(("ID", "a"), ("Value", "1")), new TestRow(("ID", "b"), ("Value", "2")));
            var mod = new TestSource("Things", new TestRow(("ID", "a"), ("Value", "9")), new TestRow(("ID", "c"), ("Value", "3")));

            // Row a keeps its first position but takes the later value 9. The new row c follows b.
            Assert.Equal(new[] { "a=9", "b=2", "c=3" }, Read(new StackedDataSource(new[] { core, mod })));
        }

        [Fact]
        public void DashOrBangRowRemovesEarlierRowsAndIsPassedOn()
        {
            var core = new TestSource("Things", new TestRow(("ID", "a"), ("Value", "1")), new TestRow(("ID", "b"), ("Value", "2")));
            var mod = new TestSource("Things", new TestRow(("ID", "-a")), new TestRow(("ID", "!b")), new TestRow(("ID", "-z")));

            // The -z row matches no earlier row but is passed on all the same.
            Assert.Equal(new[] { "-a=", "!b=", "-z=" }, Read(new StackedDataSource(new[] { core, mod })));
        }

        [Fact]
        public void RemovedIDCanBeDefinedAgainByALaterSource()
        {
            var core = new TestSource("Things", new TestRow(("ID", "a"), ("Value", "1")));
            var removal = new TestSource("Things", new TestRow(("ID", "-a")));
            var readd = new TestSource("Things", new TestRow(("ID", "a"), ("Value", "5")));

            // The removal row stays in the output ahead of the re-added row, which has the later
            // value.
            Assert.Equal(new[] { "-a=", "a=5" }, Read(new StackedDataSource(new[] { core, removal, readd })));
        }

        [Fact]
        public void CategoriesAndHasDataCoverEverySource()
        {
            var stacked = new StackedDataSource(new IDataSource[] { new TestSource("Things"), new TestSource("Others") });

            // Categories come out in the order of the sources.
            Assert.Equal(new[] { "Things", "Others" }, stacked.Categories.ToArray());
            Assert.True(stacked.HasData("Others"));
            Assert.False(stacked.HasData("Missing"));
        }
    }
}
