/*
 * Feeds the same weights in two dictionary orders to AssignmentGenerator and expects identical
 * tags, so the sector it generates must not depend on the order of keys.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Slipways.Main.Things.Maps.Generation;
using Xunit;

namespace Tests.Main.Maps
{
    // A sector's weights come from Python dicts, whose order varies between runs of the program.
    public class AssignmentGeneratorTests
    {
        private static string[] Assign(IDictionary<object, object> weights)
        {
            // A fresh RNG with the same seed on each call, so the order of the weights is the only
            // difference between the two runs.
            var generator = new AssignmentGenerator<int>(new RNG(2024));
            generator.SetOptions(weights);
            var tags = new List<string>();
            // Tags each of 40 sources; the callback records the tags in the order they are given.
            generator.Generate(Enumerable.Range(0, 40), null, (source, tag) => tags.Add(tag));
            return tags.ToArray();
        }

        [Fact]
        public void TheSameWeightsInAnotherOrderGiveTheSameSector()
        {
            var weights = new Dictionary<object, object> { ["nothing"] = 5, ["small"] = 3, ["medium"] = 2, ["large"] = 1 };
            // Builds a second dictionary from the same pairs taken in reverse order.
            var reversed = weights.Reverse().ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            Assert.Equal(Assign(weights), Assign(reversed));
        }
    }
}
