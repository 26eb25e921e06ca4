/*
 * Checks that RNG and Randomness.SeededRNG are deterministic: twenty draws repeat for the same
 * seed, and for SeededRNG the tag also chooses the sequence.
 */
using System.Linq;
using Meve.Randomizing;
using Xunit;

namespace Tests.Meve
{
    // Sectors, planets and maps are generated from seeds: the same seed must give the same sequence.
    public class RandomnessTests
    {
        /// <summary>
        /// Twenty floats between 0 and 1, compared element by element.
        /// </summary>
        private static float[] Draw(IRNG rng) => Enumerable.Range(0, 20).Select(_ => rng.Float(0f, 1f)).ToArray();

        [Fact]
        public void SameSeedRepeatsTheSequence()
        {
            Assert.Equal(Draw(new RNG(12345)), Draw(new RNG(12345)));
        }

        [Fact]
        public void SameSeedAndTagRepeatTheSequence()
        {
            Assert.Equal(Draw(Randomness.SeededRNG(987654321L, "rips")), Draw(Randomness.SeededRNG(987654321L, "rips")));
        }

        [Fact]
        public void OtherTagGivesAnotherSequence()
        {
            // Same seed, tags "rips" and "map": the sequences must differ, so generators for
            // separate features don't repeat each other.
            Assert.NotEqual(Draw(Randomness.SeededRNG(987654321L, "rips")), Draw(Randomness.SeededRNG(987654321L, "map")));
        }
    }
}
