/*
 * Builds geometry for a rip segment from an ordered run of rip points in two shapes: a Line strip
 * and a Joint fan. Both first turn the points into Triples through GenerateTriples, each holding a
 * center plus left and right edge points offset along the point's normal. From these they emit a
 * closed outline for obstruction tests, a display mesh, an optional marker strip and Unity trigger
 * box colliders. Settings lets callers force one width for every point and stretch t in the marker
 * UVs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
using Slipways.Main.Things.Rips.N;
using UnityEngine;

namespace Slipways.Main.Things.Rips
{

    public abstract class RipMeshKind
    {
        public class Settings
        {
            /// <summary>
            /// When set, this replaces every point's own width in GenerateTriples.
            /// </summary>
            public float? overrideWidth;
            /// <summary>
            /// Only the marker mesh reads this; it multiplies t in the V coordinate.
            /// </summary>
            public float  tScale = 1f;
        }

        /// <summary>
        /// Stored as a forward (z) offset in the second UV channel of center vertices; Line
        /// multiplies it by the point depth, Joint uses it as is.
        /// </summary>
        public const float CenterDip = 0.5f;

        public static readonly RipMeshKind Line    = new RipMeshKindLine();
        public static readonly RipMeshKind Joint   = new RipMeshKindJoint();

        public struct Triple
        {
            public Vector2 center;
            public Vector2 left, right;
            public Vector2 normal;
            public float t;
            public float depth;
        }

        public abstract IEnumerable<Vector2> GenerateColliderVertices(IEnumerable<RipPoint> points, Settings settings);

        public abstract void GenerateDisplayMesh(Mesh mesh, IEnumerable<RipPoint> points, Settings settings);
        public abstract void GenerateMarkerMesh(Mesh mesh, IEnumerable<RipPoint> points, Settings settings);

        public abstract void CreateUnityColliders(UnityEngine.Transform colliderHost, IEnumerable<RipPoint> points, Settings settings);


        public static List<Triple> GenerateTriples(IEnumerable<RipPoint> points, Settings settings)
        {
            List<Triple> triples = new ();
            foreach (var p in points)
            {
                Vector2 center = p.position;
                // The normal is the direction turned clockwise; e.g. direction (0,1) gives normal
                // (1,0), so left lies at -width on x and right at +width.
                Vector2 normal = new Vector2(p.direction.y, -p.direction.x);

                // Width acts as a half-width: each edge sits this far from the center, so the full
                // span is twice it.
                float width = settings.overrideWidth ?? p.width;

                triples.Add(new Triple
                {
                    center = center, left = center - width * normal, right = center + width * normal,
                    t = p.t, normal = normal, depth = p.depth
                });
            }

            return triples;
        }
    }

    public class RipMeshKindLine : RipMeshKind
    {
        public override IEnumerable<Vector2> GenerateColliderVertices(IEnumerable<RipPoint> points, Settings settings)
        {
            var triples = GenerateTriples(points, settings);

            // The outline walks the left edges forward, then the right edges backward, and repeats
            // the first left point to close; e.g. three triples give L0 L1 L2 R2 R1 R0 L0.
            var first = triples[0].left;
            foreach (var t in triples)
                yield return t.left;

            // Reverse reorders the list in place, which is why the first left point is read before
            // this.
            triples.Reverse();
            foreach (var t in triples)
                yield return t.right;

            yield return first;
        }

        public override void GenerateDisplayMesh(Mesh mesh, IEnumerable<RipPoint> points, Settings settings)
        {
            var triples    = GenerateTriples(points, settings);
            // Each triple gets three vertices, all placed at its center, in the slot order center,
            // left, right that the index pattern below relies on. Edge vertices carry their offset
            // from the center in the second UV channel, and UV x is 1 on the center and 0 on the
            // edges.
            var vertices   = new Vector3[triples.Count * 3];
            var normals    = new Vector3[vertices.Length];
            var uvs        = new Vector2[vertices.Length];
            var uvs2       = new Vector3[vertices.Length];
            var localDepthMask = Vector3.forward * CenterDip;

            int v = 0;
            foreach (var triple in triples)
            {
                float t = triple.t;
                var center = (Vector3) triple.center;
                vertices[v] = center; normals[v] = triple.normal; uvs[v] = new Vector2(1, t);
                uvs2[v++] = localDepthMask * triple.depth;

                vertices[v] = center; normals[v] = triple.normal; uvs[v] = new Vector2(0, t);
                uvs2[v++] = (Vector3) triple.left - center;

                vertices[v] = center; normals[v] = triple.normal; uvs[v] = new Vector2(0, t);
                uvs2[v++] = (Vector3) triple.right - center;
            }

            var indices = new List<int>();
            // Each step joins triple k (i..i+2) to triple k+1 (i+3..i+5) with two triangles on the
            // left half and two on the right. The last triple starts no step, so 3 triples (9
            // vertices) run i = 0 and 3, giving 8 triangles.
            for (int i = 0; i <= vertices.Length - 6; i += 3)
            {
                indices.Add(i); indices.Add(i + 1); indices.Add(i + 3);
                indices.Add(i + 1); indices.Add(i + 4); indices.Add(i + 3);

                indices.Add(i + 2); indices.Add(i); indices.Add(i + 5);
                indices.Add(i); indices.Add(i + 3); indices.Add(i + 5);
            }

            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetUVs(1, uvs2);
            mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            mesh.SetNormals(normals);
        }

        public override void CreateUnityColliders(UnityEngine.Transform colliderHost, IEnumerable<RipPoint> points, Settings settings)
        {
            var triples = GenerateTriples(points, settings);

            for (int i = 0; i < triples.Count - 1; i++)
            {
                var t1 = triples[i];
                var t2 = triples[i + 1];

                // The box takes the wider of the two ends shrunk by 10%, while its length is
                // stretched by 10%, so neighbouring boxes overlap along the rip but stay inside
                // its edges.
                float width = Mathf.Max((t1.right - t1.left).magnitude, (t2.right - t2.left).magnitude);
                width *= 0.9f;

                var collider = Meve.Utilities.GameObjects.Empty("Collider", colliderHost)
                                                 .AddComponent<UnityEngine.BoxCollider>();
                collider.isTrigger = true;
                collider.center    = Vector3.zero;
                collider.size      = new Vector3(width, 0.1f, (t2.center - t1.center).magnitude * 1.1f);
                // Each box sits at the midpoint of two consecutive centers and is turned so its
                // local z runs along that stretch, matching the z used for length in size.
                collider.gameObject.transform.localPosition = (Vector3) (t1.center + t2.center) * 0.5f;
                collider.gameObject.transform.localRotation = Quaternions.SafeLook( (Vector3) (t2.center - t1.center), Vector3.back );
            }

        }

        public override void GenerateMarkerMesh(Mesh mesh, IEnumerable<RipPoint> points, Settings settings)
        {
            var triples    = GenerateTriples(points, settings);
            // Unlike the display mesh, these two vertices per triple lie at the real left and
            // right edge positions.
            var vertices   = new Vector3[triples.Count * 2];
            var uvs        = new Vector2[vertices.Length];

            int v = 0;
            float tScale = settings.tScale;

            foreach (var triple in triples)
            {
                float t = triple.t;
                vertices[v] = triple.left; uvs[v] = new Vector2(0, t * tScale); v++;
                vertices[v] = triple.right; uvs[v] = new Vector2(1, t * tScale); v++;
            }

            var indices = new List<int>();
            // Each step forms a quad from the pair (i, i+1) and the next pair (i+2, i+3); 3
            // triples give 6 vertices, so i = 0 and 2 and 4 triangles.
            for (int i = 0; i <= vertices.Length - 4; i += 2)
            {
                indices.Add(i);
                indices.Add(i + 2);
                indices.Add(i + 3);

                indices.Add(i);
                indices.Add(i + 3);
                indices.Add(i + 1);
            }

            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetIndices(indices, MeshTopology.Triangles, 0, true);
        }
    }

    public class RipMeshKindJoint : RipMeshKind
    {
        public override IEnumerable<Vector2> GenerateColliderVertices(IEnumerable<RipPoint> points, Settings settings)
        {
            var triples = GenerateTriples(points, settings);

            // The Joint outline alternates the right and left edge of each triple and closes on
            // the first right point; e.g. two triples give R0 L0 R1 L1 R0.
            foreach (var t in triples)
            {
                yield return t.right;
                yield return t.left;
            }

            yield return triples[0].right;
        }

        public override void GenerateDisplayMesh(Mesh mesh, IEnumerable<RipPoint> points, Settings settings)
        {
            var triples    = GenerateTriples(points, settings);
            // The fan hub is the average of all centers.
            var center     = triples.Aggregate(Vector2.zero, (v, t) => v + t.center) / triples.Count;
            // Index 0 is the hub; each triple then adds a right-offset vertex, a center-dip vertex
            // and a left-offset vertex.
            var vertices   = new Vector3[triples.Count * 3 + 1];
            var normals    = new Vector3[vertices.Length];
            var uvs        = new Vector2[vertices.Length];
            var uvs2       = new Vector3[vertices.Length];

            vertices[0] = center; uvs[0].x = 1; uvs2[0] = Vector3.forward * CenterDip;
            int v = 1;
            foreach (var triple in triples)
            {
                vertices[v] = triple.center; normals[v] = triple.normal; uvs[v] = new Vector2(0, triple.t);
                uvs2[v++] = (Vector3) (triple.right - triple.center);

                vertices[v] = triple.center; normals[v] = triple.normal; uvs[v] = new Vector2(1, triple.t);
                uvs2[v++] = Vector3.forward * CenterDip;

                vertices[v] = triple.center; normals[v] = triple.normal; uvs[v] = new Vector2(0, triple.t);
                uvs2[v++] = (Vector3) (triple.left - triple.center);
            }

            var indices = new List<int>();
            // Each consecutive vertex pair forms a triangle with the hub. The extra triangle after
            // the loop joins the last vertex back to vertex 1 to close the fan; e.g. 2 triples
            // give 7 vertices, five loop triangles, plus (6,1,0).
            for (int i = 1; i < vertices.Length - 1; i++)
            {
                indices.Add(i);
                indices.Add(i + 1);
                indices.Add(0);
            }

            indices.Add(vertices.Length - 1);
            indices.Add(1);
            indices.Add(0);

            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.SetUVs(1, uvs2);
            mesh.SetIndices(indices, MeshTopology.Triangles, 0, true);
        }

        public override void CreateUnityColliders(UnityEngine.Transform colliderHost, IEnumerable<RipPoint> points, Settings settings)
        {
            // A single box covers the axis-aligned bounds of every center and edge point, 0.2 deep
            // in z.
            var aabb = Indexing.CollidingPolygon.CalculateAABB(GenerateTriples(points, settings).SelectMany(trip => new[] {trip.center, trip.left, trip.right}));
            var collider = Meve.Utilities.GameObjects.Empty("Collider", colliderHost)
                                             .AddComponent<UnityEngine.BoxCollider>();
            collider.isTrigger = true;
            collider.center    = aabb.center;
            collider.size      = new(aabb.width, aabb.height, 0.2f);
        }

        /// <summary>
        /// Joints draw no marker, so the given mesh is left as passed in.
        /// </summary>
        public override void GenerateMarkerMesh(Mesh mesh, IEnumerable<RipPoint> points, Settings settings)
        {
        }
    }
}
