/*
 * Checks cost parsing and CompoundCost arithmetic: the rounding of Multiply and Discount, where
 * Add puts a new resource, how time parts are changed or dropped, and that + leaves its operand as
 * it was. The two resources are built through the same row reader the game uses, so the costs hold
 * real Resource instances. Amount pulls one resource's figure out of a compound cost for the
 * assertions.
 */
using System.Linq;
using Dorsadex.Exceptions;
using Meve.Worlds.Services;
using Slipways.General.GameData.Files;
using Slipways.Main.Costs;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes.Products;
using Tests.Dorsadex;
using Xunit;

namespace Tests.Main
{
    public class CostTests
    {
        /// <summary>
        /// Static, so every test compares against the same two instances; Amount matches resources
        /// with ==.
        /// </summary>
        private static readonly Resource Cash = MakeResource("cash");
        private static readonly Resource Science = MakeResource("science");

        /// <summary>A resource read from a sheet row the way the game reads it, without rules.</summary>
        private static Resource MakeResource(string id)
        {
            // The row reader takes its services from this registry, here holding only a scripting
            // service made without a file resolver.
            var services = new ServiceRegistry();
            services.Register(new ScriptingService((IFileResolver) null));
            var row = new TestRow(("ID", id), ("Name", id), ("Text Color", "#FFFFFF"), ("Suffix", ""),
                ("Exportable", ""), ("Manually Routed", ""), ("Complex", ""), ("Rules", ""));
            return Resource.CreateRowReader(services)(row);
        }

        /// <summary>
        /// Single throws when the cost holds no ResourceCost for the resource or more than one, so
        /// it also catches duplicates.
        /// </summary>
        private static int Amount(CompoundCost cost, Resource resource) =>
            cost.ExtractAll<ResourceCost>().Single(rc => rc.Resource == resource).Amount;

        [Fact]
        public void TimeUnitsParseAsMonthsAndYearsOfTwelve()
        {
            // "2y" gives 24: a year counts as twelve months.
            var costs = Cost.ParseMultiple("3mo, 2y").Cast<TimeCost>().Select(c => c.Months);

            Assert.Equal(new[] { 3, 24 }, costs);
        }

        [Fact]
        public void CostWithoutAmountOrWithUnknownUnitIsAParseError()
        {
            // A bare resource name has no amount, and "parsecs" is no known unit.
            Assert.Throws<ParseException>(() => Cost.Parse("cash"));
            Assert.Throws<ParseException>(() => Cost.Parse("5parsecs"));
        }

        [Fact]
        public void MultiplyRoundsToNearestEvenAndLeavesOtherResources()
        {
            var cost = new CompoundCost(new ResourceCost(Cash, 5), new ResourceCost(Science, 7));

            // 5 × 0.5 = 2.5, which rounds to 2, the even neighbour; Science's 7 is left alone.
            var halved = cost.Multiply(Cash, 0.5f);

            Assert.Equal(2, Amount(halved, Cash));
            Assert.Equal(7, Amount(halved, Science));
        }

        [Fact]
        public void DiscountRoundsUp()
        {
            // Half of 5 is again 2.5, but a discount rounds it up to 3, where Multiply gave 2.
            var discounted = new Discount("test", null, 0.5f).Apply(new ResourceCost(Cash, 5));

            Assert.Equal(3, discounted.Amount);
        }

        [Fact]
        public void AddingAMissingResourceInsertsItFirst()
        {
            // Cash isn't present yet, so Add inserts a new ResourceCost at index 0, ahead of the
            // time part.
            var cost = new CompoundCost(TimeCost.Of(2)).Add(Cash, 5);

            Assert.IsType<ResourceCost>(cost.Costs[0]);
            Assert.Equal(5, Amount(cost, Cash));
            Assert.Equal(2, cost.Extract<TimeCost>().Months);
        }

        [Fact]
        public void ChangingTimeToZeroDropsTheTimePart()
        {
            var cost = new CompoundCost(new ResourceCost(Cash, 1), TimeCost.Of(4));

            // ChangeTime(0) removes the TimeCost rather than keeping a zero one; ModifyTime maps
            // the months through the function, 4 + 2 = 6.
            Assert.False(cost.ChangeTime(0).Has<TimeCost>());
            Assert.Equal(6, cost.ModifyTime(m => m + 2).Extract<TimeCost>().Months);
        }

        [Fact]
        public void AddedCostIsAppendedToACopy()
        {
            var cost = new CompoundCost(new ResourceCost(Cash, 1));

            // The + operator appends to a copy; Without<TimeCost> on the sum drops the time again,
            // leaving only the cash.
            var sum = cost + TimeCost.Of(3);

            Assert.Single(cost.Costs);
            Assert.Equal(2, sum.Costs.Length);
            Assert.Single(sum.Without<TimeCost>().Costs);
        }
    }
}
