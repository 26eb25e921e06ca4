/*
 * Checks the Mesh extension generators for a disc, a subdivided ring and a UV sphere by counting
 * vertices and triangles. AssertIndicesFit is shared by every test and checks submesh 0.
 */
using System.Linq;
using Slipways.Rendering.Meshes;
using UnityEngine;
using Xunit;

namespace Tests.Rendering
{
    public class MeshGenerationTests
    {
        private static void AssertIndicesFit(Mesh mesh, int triangles)
        {
            var indices = mesh.GetIndices(0);
            // Three indices per triangle, so 13 triangles need 39.
            Assert.Equal(triangles * 3, indices.Length);
            Assert.All(indices, i => Assert.InRange(i, 0, mesh.vertices.Length - 1));
            // The range check and the distinct count together mean that every vertex is used by
            // some triangle.
            Assert.Equal(mesh.vertices.Length, indices.Distinct().Count());
        }

        [Fact]
        public void DiscIsAFanOfOneTrianglePerRimSegment()
        {
            // Circumference 62.8 in segments of at most 5: 13 segments around one centre vertex.
            var mesh = new Mesh().GenerateDisc(10f, 5f);

            // 13 rim vertices plus the centre. With 13 triangles over 13 rim vertices, the last
            // triangle must reuse the first rim vertex to close the fan.
            Assert.Equal(14, mesh.vertices.Length);
            AssertIndicesFit(mesh, 13);
        }

        [Fact]
        public void DiscHasAtLeastSixSegments()
        {
            // A segment length of 100 on a circumference near 6.3 would give a single segment, and
            // the generator raises it to six.
            var mesh = new Mesh().GenerateDisc(1f, 100f);

            Assert.Equal(7, mesh.vertices.Length);
            AssertIndicesFit(mesh, 6);
        }

        [Fact]
        public void SubdividedRingHasTwoTrianglesPerQuadBetweenItsLayers()
        {
            // Outer circumference 12.6 in segments of at most 1: 13 segments, 14 layers of 3 vertices.
            var mesh = new Mesh().GenerateSubdividedRing(1f, 2f, 3, 1f);

            Assert.Equal(14 * 3, mesh.vertices.Length);
            // Three vertices across each layer make two quads per strip, so 13 strips × 2 quads ×
            // 2 triangles gives 52.
            AssertIndicesFit(mesh, 13 * 2 * 2);
        }

        [Fact]
        public void RingUVsRiseThroughEveryRepeatAndSphereTangentsCarryTheirSign()
        {
            // 13 segments of a texture repeated 3 times: V runs from 0 to 3 without wrapping back.
            var ring = new Mesh().GenerateSubdividedRing(1f, 2f, 2, 1f, vRepeats: 3f, generateUV: true);
            // With two vertices per layer, every second UV is taken as one V value per layer.
            var vs = ring.uv.Where((uv, i) => i % 2 == 0).Select(uv => uv.y).ToList();
            Assert.All(vs.Zip(vs.Skip(1)), pair => Assert.True(pair.Second > pair.First));
            // The last layer ends at V = 3 within four decimals rather than back at 0, which is
            // why the rising check above holds all the way round.
            Assert.Equal(3f, vs.Last(), 4);

            // Every sphere tangent must have w = 1.
            Assert.All(new Mesh().GenerateUVSphere(1f, 4, 6).tangents, t => Assert.Equal(1f, t.w));
        }

        [Fact]
        public void UVSphereHasTwoTrianglesPerQuadOfItsGrid()
        {
            var mesh = new Mesh().GenerateUVSphere(2f, 8, 12);

            // 8 and 12 divisions give (8+1)×(12+1) = 117 vertices, one more along each direction
            // than there are quads.
            Assert.Equal(9 * 13, mesh.vertices.Length);
            AssertIndicesFit(mesh, 8 * 12 * 2);
            // Every vertex lies at the requested radius of 2, to three decimals.
            Assert.All(mesh.vertices, v => Assert.Equal(2f, v.magnitude, 3));
        }
    }
}
