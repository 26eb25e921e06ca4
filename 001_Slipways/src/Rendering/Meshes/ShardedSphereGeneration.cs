/*
 * Builds a sphere mesh split into shards. It copies a base mesh into shared vertex and triangle
 * objects, or uses a temporary generated sphere when none is given, and links each triangle to its
 * edge neighbours. It then randomly groups linked triangles into blocks and averages each block's
 * vertex positions into a centroid. For each triangle it writes an outer face, a wall on each edge
 * that borders another block or has no neighbour, and an inner cap pushed toward the origin. Every
 * output vertex stores its block centroid in UV channel 2, with w = 0 on the outer surface and w =
 * 1 on the inner surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using UnityEngine;
using UnityEngine.Rendering;

namespace Slipways.Rendering.Meshes;

/// <summary>
/// Generation utilities for shattered sphere meshes used by shattering effects.
/// </summary>
public class ShardedSphereGeneration
{
    public class GenerationSettings
    {
        /// <summary>
        /// Declared non-null but may be left null, because `Generate` fills it with a new `RNG` and
        /// so writes back into the caller's settings object.
        /// </summary>
        public IRNG     rng             = null!;
        public Mesh?    baseMesh;
        public float    extrudeDepth    = 0.1f;
        public float    extrudeUVDepth  = 0.05f;
        public int      fragmentCount   = 200;
    }
    /// <summary>
    /// With an owner, the mesh comes from `MeshGeneration.BorrowMesh`; otherwise a plain new `Mesh`
    /// is returned to the caller.
    /// </summary>
    public static Mesh Generate (GenerationSettings settings, Meve.Worlds.Views.View? owner = null)
    {
        settings.rng ??= new RNG();

        var sphere = settings.baseMesh;
        if (sphere == null)
        {
            sphere = new Mesh();
            MeshGeneration.GenerateUVSphere(sphere, 1f, 32, 64);
        }
        var md = DeriveMeshDataFrom(sphere);
        // The vertex and index data were already copied into `Vtx` and `Tri` objects, so a
        // temporary sphere can go. A caller-supplied base mesh is left alone.
        if (settings.baseMesh == null) UnityEngine.Object.Destroy(sphere);
        // `BuildBlocks` sets `tri.block` on every triangle, and the centroids must be filled
        // before `WriteMesh`, because `Emit`, `Extrude` and `Cap` read them.
        AssignCentroids(BuildBlocks(md.tris, settings));
        var newMesh = (owner != null) ? MeshGeneration.BorrowMesh("Shards", owner) : new Mesh();
        // Each source triangle emits at least 6 and up to 18 vertices, so even 5000 triangles can
        // reach 90000 vertices, past the 65535 limit of 16-bit indices.
        newMesh.indexFormat = IndexFormat.UInt32;
        return WriteMesh(newMesh, md, settings);
    }

    class MeshData
    {
        public Vtx[]    vtxs    = null!;
        public Tri[]    tris    = null!;
    }

    class Vtx
    {
        public Vector3 pos;
        public Vector2 uv;
        public Vector3 normal;
        public Vector4 tangent;
    }

    /// <summary>
    /// `neighbor12`, `neighbor23` and `neighbor31` hold the triangle across edge v1–v2, v2–v3 and
    /// v3–v1. Each stays null when no matching edge was found.
    /// </summary>
    class Tri
    {
        public Vtx      v1          = null!;
        public Vtx      v2          = null!;
        public Vtx      v3          = null!;
        public Tri?     neighbor12;
        public Tri?     neighbor23;
        public Tri?     neighbor31;
        public Block?   block;
    }
    
    class Block
    {
        public Vector3      centroid    = Vector3.zero;
        public List<Tri>    tris        = new List<Tri>();
    }

    class OutputData
    {
        public List<Vector3>    vertices    = new List<Vector3>();
        public List<Vector2>    uv          = new List<Vector2>();
        public List<Vector4>    uv2         = new List<Vector4>(); // xyz = block centroid, w = inner/outer
        public List<Vector3>    normals     = new List<Vector3>();
        public List<Vector4>    tangents    = new List<Vector4>();
        public List<int>        indices     = new List<int>();
    }

    /// <summary>
    /// The uv, normal and tangent arrays are indexed with the vertex index, so they must be at
    /// least as long as `vertices`. Triangles share `Vtx` objects by reference, which is what
    /// `AssignNeighbors` compares.
    /// </summary>
    static MeshData DeriveMeshDataFrom (Mesh mesh)
    {
        var vertices    = mesh.vertices;
        var uvs         = mesh.uv;
        var normals     = mesh.normals;
        var tangents    = mesh.tangents;
        var vtxCount    = vertices.Length; 
        var vertexData  = new Vtx[vtxCount];
        for (int i = 0; i < vtxCount; i++)
        {
            vertexData[i] = new Vtx {
                pos     = vertices[i],
                uv      = uvs[i],
                normal  = normals[i],
                tangent = tangents[i]
            };
        }

        // Only submesh 0 is read, and its indices are taken three at a time as triangles.
        var indices     = mesh.GetIndices(0);
        var indexCount  = indices.Length;
        var triData     = new Tri[indices.Length / 3];
        var triCounter  = 0;
        var idxCounter  = 0;
        while (idxCounter < indexCount)    // Create tris
        {
            var v1 = vertexData[indices[idxCounter++]];
            var v2 = vertexData[indices[idxCounter++]];
            var v3 = vertexData[indices[idxCounter++]];
            triData[triCounter++] = new Tri { v1 = v1, v2 = v2, v3 = v3 };
        }

        AssignNeighbors(triData); // Assign neighbors

        return new MeshData { vtxs = vertexData, tris = triData };
    }

    /// <param name="triList">Must all be wired into a single mesh.</param>
    static void AssignNeighbors (Tri[] triList)
    {
        // triDict maps vertex pairs to tris that share a direct edge (in either direction)
        // to avoid a lookup by the reverse edge we check for it before we add it

        var triDict = new Dictionary<(Vtx, Vtx), Tri>();
        // Each unmatched edge is stored under its directed vertex pair. A neighbour with the same
        // winding walks the shared edge the other way. So tri A (a,b,c) stores (a,b), and tri B
        // (b,a,d) looks up (a,b) for its edge 1–2, finds A, and removes the entry so the edge
        // pairs only once. Vertices are compared by reference, so duplicated seam vertices never
        // pair.
        foreach (var tri in triList)
        {
            // Edge 1-2
            if (triDict.TryGetValue((tri.v2, tri.v1), out var oppositeTri))
            {
                triDict.Remove((tri.v2, tri.v1));

                tri.neighbor12 = oppositeTri;
                // The stored key began at `tri.v2`, so whichever vertex of the opposite triangle
                // equals `tri.v2` marks the edge it started. v1 means edge 1–2, v2 means edge 2–3,
                // and otherwise it is edge 3–1.
                if (oppositeTri.v1 == tri.v2) oppositeTri.neighbor12 = tri;
                else if (oppositeTri.v2 == tri.v2) oppositeTri.neighbor23 = tri;
                else oppositeTri.neighbor31 = tri;
            }
            else
                triDict[(tri.v1, tri.v2)] = tri;
            
            if (triDict.TryGetValue((tri.v3, tri.v2), out oppositeTri)) // Edge 2-3
            {
                triDict.Remove((tri.v3, tri.v2));

                tri.neighbor23 = oppositeTri;
                if (oppositeTri.v1 == tri.v3) oppositeTri.neighbor12 = tri;
                else if (oppositeTri.v2 == tri.v3) oppositeTri.neighbor23 = tri;
                else oppositeTri.neighbor31 = tri;
            }
            else
                triDict[(tri.v2, tri.v3)] = tri;

            if (triDict.TryGetValue((tri.v1, tri.v3), out oppositeTri)) // Edge 3-1
            {
                triDict.Remove((tri.v1, tri.v3));

                tri.neighbor31 = oppositeTri;
                if (oppositeTri.v1 == tri.v1) oppositeTri.neighbor12 = tri;
                else if (oppositeTri.v2 == tri.v1) oppositeTri.neighbor23 = tri;
                else oppositeTri.neighbor31 = tri;
            }
            else
                triDict[(tri.v3, tri.v1)] = tri;
        }

        // Any triangle with no neighbour on any edge throws here, before block building starts.
        foreach (var tri in triList) // Validation
            if (tri.neighbor12 == null && tri.neighbor23 == null && tri.neighbor31 == null)
                throw new InvalidOperationException("Found a triangle with no neighbors.");
    }

    /// <summary>
    /// Puts every triangle in its own single-triangle block.
    /// </summary>
    static List<Block> BuildOneTriBlocks (IRNG rng, Tri[] triList)
    {
        var blocks = new List<Block>();
        foreach (var tri in triList)
        {
            var block = new Block();
            block.tris.Add(tri);
            tri.block = block;
            blocks.Add(block);
        }
        return blocks;
    }

    /// <summary>
    /// Picks a random unassigned triangle and a random edge. If the neighbour across that edge is
    /// already in a block, the triangle joins it. Otherwise the pair starts a new block, but only
    /// while the block count is under `fragmentCount`. With a count of 200, once 200 blocks exist,
    /// triangles can only join existing blocks.
    /// </summary>
    static List<Block> BuildBlocks (Tri[] triList, GenerationSettings settings)
    {
        var rng = settings.rng;
        var desiredFragmentCount = settings.fragmentCount;

        var unassignedTris = triList.ToList();
        var allBlocks = new List<Block>();

        while (unassignedTris.Count > 0)
        {
            var tri = Randomness.Pick(rng, unassignedTris);
            var sharedTriIndex = rng.RandomIntUnder(3);
            Tri? joinTri = null;
            switch (sharedTriIndex)
            {
            case 0: joinTri = tri.neighbor12; break;
            case 1: joinTri = tri.neighbor23; break;
            case 2: joinTri = tri.neighbor31; break;
            }
            // A missing neighbour on the chosen edge assigns nothing, and the triangle stays in
            // the pool to be tried again.
            if (joinTri != null)
            {
                if (joinTri.block != null)      // Join the existing block
                {
                    tri.block = joinTri.block;
                    tri.block.tris.Add(tri);
                    unassignedTris.Remove(tri);
                }
                else // Create a new block if we need to
                {
                    // At the cap, the triangle stays unassigned and is retried later, ideally
                    // against a neighbour that has since joined a block.
                    if (allBlocks.Count >= desiredFragmentCount) continue;
                    
                    var block = new Block();
                    tri.block = block;
                    joinTri.block = block;
                    block.tris = [ tri, joinTri ];
                    allBlocks.Add(block);

                    unassignedTris.Remove(tri);
                    unassignedTris.Remove(joinTri);
                }
            }
        }

        return allBlocks;
    }

    /// <summary>
    /// Every triangle adds all three of its corners, so shared vertices count once per triangle.
    /// For two triangles sharing two vertices, six positions are summed and divided by 6, and the
    /// shared pair weighs double.
    /// </summary>
    static void AssignCentroids (IEnumerable<Block> blocks)
    {
        foreach (var block in blocks)
        {
            var centroid = Vector3.zero;
            foreach (var tri in block.tris)
            {
                centroid += tri.v1.pos;
                centroid += tri.v2.pos;
                centroid += tri.v3.pos;
            }
            block.centroid = centroid / (block.tris.Count * 3);
        }

    }

    /// <summary>
    /// `Emit` appends to parallel lists, so entry k of each list describes the same output vertex.
    /// `SetIndices` needs those vertices already set.
    /// </summary>
    static Mesh WriteMesh (Mesh mesh, MeshData md, GenerationSettings settings)
    {
        var outData = new OutputData();
        foreach (var tri in md.tris)
            Emit(tri, outData, settings);

        mesh.name = "Shards";
        mesh.SetVertices(outData.vertices);
        mesh.SetUVs(0, outData.uv); // Standard mesh UV
        // The centroid data goes into UV channel index 2, not channel 1.
        mesh.SetUVs(2, outData.uv2);// The chunk coordinate uvs
        mesh.SetNormals(outData.normals);
        mesh.SetTangents(outData.tangents);
        mesh.SetIndices(outData.indices.ToArray(), MeshTopology.Triangles, 0);
        return mesh;
    }

    /// <summary>
    /// Generate the 'core' of the extruded block
    /// </summary>
    static void Emit (Tri tri, OutputData mesh, GenerationSettings settings)
    {
        // The outer face gets its own three vertex copies, so no output vertex is shared between
        // triangles or blocks.
        var center = mesh.vertices.Count;

        mesh.vertices.Add(tri.v1.pos);
        mesh.vertices.Add(tri.v2.pos);
        mesh.vertices.Add(tri.v3.pos);
        mesh.uv.Add(tri.v1.uv);
        mesh.uv.Add(tri.v2.uv);
        mesh.uv.Add(tri.v3.uv);
        
        var centroid = tri.block!.centroid;
        var uv = new Vector4(centroid.x, centroid.y, centroid.z, 0);
        mesh.uv2.Add(uv);
        mesh.uv2.Add(uv);
        mesh.uv2.Add(uv);
        mesh.normals.Add(tri.v1.normal);
        mesh.normals.Add(tri.v2.normal);
        mesh.normals.Add(tri.v3.normal);
        mesh.tangents.Add(tri.v1.tangent);
        mesh.tangents.Add(tri.v2.tangent);
        mesh.tangents.Add(tri.v3.tangent);
        
        mesh.indices.Add(center);
        mesh.indices.Add(center + 1);
        mesh.indices.Add(center + 2);

        // A null neighbour gives a null block, which never equals the triangle's block, so open
        // edges get walls too. The edge is passed end-first (v2, v1).
        if (tri.neighbor12?.block != tri.block) Extrude(tri, tri.v2, tri.v1, mesh, settings);
        if (tri.neighbor23?.block != tri.block) Extrude(tri, tri.v3, tri.v2, mesh, settings);
        if (tri.neighbor31?.block != tri.block) Extrude(tri, tri.v1, tri.v3, mesh, settings);

        Cap(tri, mesh, settings);
    }

    /// <summary>
    /// Generate the 'wall' of the extruded block
    /// </summary>
    static void Extrude (Tri tri, Vtx v1, Vtx v2, OutputData mesh, GenerationSettings settings)
    {
        // The inner point moves toward the origin along the vertex's direction. On a unit sphere
        // with depth 0.1, (1,0,0) becomes (0.9,0,0).
        var innerV1 = v1.pos - v1.pos.normalized * settings.extrudeDepth;
        var innerV2 = v2.pos - v2.pos.normalized * settings.extrudeDepth;
        
        // Find deltaUV; rotate it to make the goodness UV depth

        var deltaUV = (v2.uv - v1.uv).normalized;
        // Rotates the unit UV edge direction by 90°, (x,y) → (−y,x), then scales it. An edge along
        // (1,0) with depth 0.05 offsets the inner UVs by (0,0.05).
        deltaUV = new Vector2(-deltaUV.y, deltaUV.x) * settings.extrudeUVDepth;

        // Each normal is the cross product of one endpoint's normal with the edge direction. The
        // v1-end vertices use `innerNormal` and the v2-end vertices use `outerNormal`.
        var innerNormal = Vector3.Cross(v1.normal, v2.pos - v1.pos).normalized;
        var outerNormal = Vector3.Cross(v2.normal, v2.pos - v1.pos).normalized;

        // Tangents are standard Unity 4-vectors defined (x, y, z): tangent, w: bitangent direction
        var tangent = (Vector4)(v2.pos - v1.pos).normalized;

        // The quad's corner order is outer v1, outer v2, inner v2, inner v1. The indices below
        // split it into triangles (0,1,2) and (0,2,3).
        var corner = mesh.vertices.Count;

        mesh.vertices.Add(v1.pos);
        mesh.vertices.Add(v2.pos);
        mesh.vertices.Add(innerV2);
        mesh.vertices.Add(innerV1);

        mesh.uv.Add(v1.uv);
        mesh.uv.Add(v2.uv);
        mesh.uv.Add(v2.uv + deltaUV);
        mesh.uv.Add(v1.uv + deltaUV);
        
        var centroid = tri.block!.centroid;
        var core = new Vector4(centroid.x, centroid.y, centroid.z, 0);
        var wall = new Vector4(centroid.x, centroid.y, centroid.z, 1);
        // The outer edge keeps w = 0, like the outer face, and the inner edge takes w = 1, like
        // the cap.
        mesh.uv2.Add(core);
        mesh.uv2.Add(core);
        mesh.uv2.Add(wall);
        mesh.uv2.Add(wall);

        mesh.normals.Add(innerNormal);
        mesh.normals.Add(outerNormal);
        mesh.normals.Add(outerNormal);
        mesh.normals.Add(innerNormal);
        mesh.tangents.Add(tangent);
        mesh.tangents.Add(tangent);
        mesh.tangents.Add(tangent);
        mesh.tangents.Add(tangent);

        mesh.indices.Add(corner + 0);
        mesh.indices.Add(corner + 1);
        mesh.indices.Add(corner + 2);
        mesh.indices.Add(corner + 0);
        mesh.indices.Add(corner + 2);
        mesh.indices.Add(corner + 3);
    }

    /// <summary>
    /// Generate the 'bottom' of the extruded block
    /// </summary>
    static void Cap (Tri tri, OutputData mesh, GenerationSettings settings)
    {
        // The cap is the triangle moved inward by `extrudeDepth`. Its normals and tangents are
        // negated and its winding is reversed (0,2,1), so it faces the opposite way from the outer
        // face.
        var corner = mesh.vertices.Count;

        var v1 = tri.v1.pos - tri.v1.pos.normalized * settings.extrudeDepth;
        var v2 = tri.v2.pos - tri.v2.pos.normalized * settings.extrudeDepth;
        var v3 = tri.v3.pos - tri.v3.pos.normalized * settings.extrudeDepth;

        mesh.vertices.Add(v1);
        mesh.vertices.Add(v2);
        mesh.vertices.Add(v3);

        mesh.uv.Add(tri.v1.uv);
        mesh.uv.Add(tri.v2.uv);
        mesh.uv.Add(tri.v3.uv);

        var centroid = tri.block!.centroid;
        var wall = new Vector4(centroid.x, centroid.y, centroid.z, 1);
        mesh.uv2.Add(wall);
        mesh.uv2.Add(wall);
        mesh.uv2.Add(wall);

        mesh.normals.Add(-tri.v1.normal);
        mesh.normals.Add(-tri.v2.normal);
        mesh.normals.Add(-tri.v3.normal);
        mesh.tangents.Add(-tri.v1.tangent);
        mesh.tangents.Add(-tri.v2.tangent);
        mesh.tangents.Add(-tri.v3.tangent);

        mesh.indices.Add(corner + 0);
        mesh.indices.Add(corner + 2);
        mesh.indices.Add(corner + 1);
    }
}
