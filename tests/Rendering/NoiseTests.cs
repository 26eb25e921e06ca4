/*
 * Checks the textures produced by PerlinGenerator and FlowMapGenerator by reading their pixels
 * back. Noise must be the same for the same seed and different for another seed, stay within 0 to
 * 1 with real spread, and join without a jump where a row wraps round. Flow-map pixels must encode
 * vectors no longer than half a channel around the 0.5 centre, and the same input must give the
 * same output.
 */
using System.Linq;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;
using Xunit;

namespace Tests.Rendering
{
    public class NoiseTests
    {
        /// <summary>
        /// Builds a 64×32 single-channel texture and returns its red values row by row. The width
        /// comes first, as the row slicing in the seam test shows.
        /// </summary>
        private static float[] Noise(Vector3 seed, float radius)
        {
            var texture = (Texture2D)new PerlinGenerator(null, 64, 32, TextureFormat.R8).GenerateNoise(seed, radius);
            return texture.GetPixels().Select(c => c.r).ToArray();
        }

        [Fact]
        public void SameSeedGivesTheSameNoiseAndAnotherSeedOtherNoise()
        {
            var seed = new Vector3(3.5f, -12f, 20f);

            Assert.Equal(Noise(seed, 1f), Noise(seed, 1f));
            // Shifting the seed by one on every axis must change at least one pixel.
            Assert.NotEqual(Noise(seed, 1f), Noise(seed + Vector3.one, 1f));
        }

        [Fact]
        public void NoiseVariesWithinZeroToOne()
        {
            var values = Noise(new Vector3(-7f, 1f, 30f), 1f);

            Assert.All(values, v => Assert.InRange(v, 0f, 1f));
            // A spread above 0.2 rules out a flat or nearly flat texture.
            Assert.True(values.Max() - values.Min() > 0.2f);
        }

        [Fact]
        public void NoiseWrapsAroundTheSphereWithoutASeam()
        {
            var texture = (Texture2D)new PerlinGenerator(null, 256, 16, TextureFormat.R8).GenerateNoise(new Vector3(5f, 5f, 5f), 1f);
            // The texture is 256 pixels wide, so skipping 8 × 256 pixels and taking 256 reads row
            // 8 of 16.
            var row = texture.GetPixels().Skip(8 * 256).Take(256).Select(c => c.r).ToArray();

            var steps = row.Zip(row.Skip(1), (a, b) => System.Math.Abs(a - b)).ToArray();
            // The wrap from the last pixel back to the first may not jump more than the largest
            // step between neighbours inside the row.
            Assert.True(System.Math.Abs(row[255] - row[0]) <= steps.Max());
        }

        [Fact]
        public void FlowMapHoldsVectorsOfAtMostUnitLengthAroundTheCentre()
        {
            // One disposable generator serves both calls, so the second result also shows that
            // generating twice gives the same pixels.
            using var generator = new FlowMapGenerator(null, null, null, 32);
            var pixels = ((Texture2D)generator.Generate(new Vector3(1f, 2f, 3f), 2f)).GetPixels();

            // Red and green minus 0.5 form a vector whose length must stay within 0.5, with a
            // small tolerance for 8-bit rounding.
            Assert.All(pixels, c => Assert.InRange(new Vector2(c.r - 0.5f, c.g - 0.5f).magnitude, 0f, 0.5001f));
            Assert.Equal(pixels, ((Texture2D)generator.Generate(new Vector3(1f, 2f, 3f), 2f)).GetPixels());
        }
    }
}
