/*
 * Builds Unity meshes for hole shapes from 2D point lists: a fan around the origin, a strip
 * between an inner edge and its paired outer edge, and a thin band along a projected line. Each
 * method fills positions, UV channel 0 with shape values and UV channel 1 with each vertex's
 * offset back to its previous position, reading previousPoints index by index alongside points.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Holes;

public static class HoleMeshes
{
    /// <summary>
    /// Fans out from a centre vertex at the origin, so N points give N+1 vertices and N-1
    /// triangles; for example, 4 points give (0,1,2), (0,2,3) and (0,3,4).
    /// </summary>
    public static void GenerateDisplayMesh(
        Mesh mesh,
        IReadOnlyList<Vector2> points,
        IReadOnlyList<Vector2>? previousPoints,
        Settings settings)
    {
        previousPoints = previousPoints ?? points;

        var vertices = new Vector3[points.Count + 1];
        var uvs = new Vector2[points.Count + 1];
        var prevPosUvs = new Vector3[points.Count + 1];

        vertices[0] = Vector3.zero;
        // The centre UV is (mean point distance, 1) and each rim UV is (own distance, 0); Average
        // throws on an empty list.
        uvs[0] = new Vector2(points.Select(p => p.magnitude).Average(), 1.0f);
        prevPosUvs[0] = Vector2.zero;

        var i = 1;
        var j = 0;
        foreach (var pt in points)
        {
            vertices[i] = pt;
            uvs[i] = new Vector2(pt.magnitude, 0);
            prevPosUvs[i] = previousPoints[j] - pt;
            i++;
            j++;
        }

        var indices = new List<int>();
        for (var k = 1; k <= vertices.Length - 2; k++)
        {
            indices.Add(0);
            indices.Add(k);
            indices.Add(k + 1);
        }

        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetUVs(1, prevPosUvs);
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
    }

    public static void GenerateDisplayMeshForInverted(
        Mesh mesh,
        IReadOnlyList<Vector2> points,
        IReadOnlyList<Vector2>? previousPoints,
        Settings settings)
    {
        previousPoints ??= points;

        // The expected layout is an inner edge, then an outer edge of equal length, then one
        // closing point that len = Count-1 drops. Counterpart pairs each inner index with its
        // outer partner: 7 points give symmetryPt 3, outerEdgeBase 5 and the pairs 0-5, 1-4 and
        // 2-3.
        var symmetryPt = (points.Count - 1) / 2;
        var outerEdgeBase = points.Count - 2;

        int Counterpart(int outerIndex)
        {
            return outerEdgeBase - outerIndex;
        }

        var len = points.Count - 1;

        var vertices = new Vector3[len];
        var uvs = new Vector2[len];
        var prevPosUvs = new Vector3[len];
        for (var i = 0; i < len; i++)
        {
            var point = points[i];
            vertices[i] = point;
            // UV x is the distance to the paired point on the other edge, and UV y is 0 on the
            // inner edge and 1 on the outer edge.
            uvs[i] = new Vector2((points[Counterpart(i)] - point).magnitude, i >= symmetryPt ? 1.0f : 0.0f);
            prevPosUvs[i] = previousPoints[i] - point;
        }

        var indices = new List<int>();
        // Builds one quad, as two triangles, for each pair of neighbouring inner points; the
        // 7-point example gives (0,1,4), (0,4,5), (1,2,3) and (1,3,4).
        for (var i = 0; i <= symmetryPt - 2; i++)
        {
            indices.Add(i);
            indices.Add(i + 1);
            indices.Add(Counterpart(i + 1));

            indices.Add(i);
            indices.Add(Counterpart(i + 1));
            indices.Add(Counterpart(i + 0));
        }

        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetUVs(1, prevPosUvs);
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
    }

    public static void GenerateProjectionMesh(
        Mesh mesh,
        IReadOnlyList<Vector2> points,
        IReadOnlyList<Vector2>? previousPoints,
        Settings settings)
    {
        var vertices = new Vector3[points.Count * 2];
        var uvs = new Vector2[points.Count * 2];
        var prevPosUvs = new Vector3[points.Count * 2];

        var i = 0;
        var j = 0;

        var width = settings.projectionLineWidth;
        var t = 0.0f;

        var delta = 1.0f / (points.Count - 1);

        // Each point becomes two vertices: the point itself with UV x 1, and a copy moved
        // projectionLineWidth toward the origin with UV x 0. On both, UV y is t, which runs from 0
        // at the first point to 1 at the last.
        foreach (var pt in points)
        {
            vertices[i] = pt;
            uvs[i] = new Vector2(1, t);
            prevPosUvs[i] = previousPoints[j] - pt;
            i++;

            var norm = pt.normalized;
            var prevNorm = previousPoints[j].normalized;
            var pt2 = pt - norm * width;
            var prevPt2 = previousPoints[j] - prevNorm * width;

            vertices[i] = pt2;
            uvs[i] = new Vector2(0, t);
            prevPosUvs[i] = prevPt2 - pt2;
            i++;

            t += delta;
            j++;
        }

        var indices = new List<int>();
        // Quads join consecutive vertex pairs, so N points give 2N vertices and N-1 quads; for 3
        // points, k takes the values 0 and 2.
        for (var k = 0; k <= vertices.Length - 4; k += 2)
        {
            indices.Add(k);
            indices.Add(k + 2);
            indices.Add(k + 3);

            indices.Add(k);
            indices.Add(k + 3);
            indices.Add(k + 1);
        }

        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetUVs(1, prevPosUvs);
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
    }

    public class Settings
    {
        public float projectionLineWidth = 0.05f;
    }
}
