using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Rendering.Meshes
{
    /// <summary>
    ///     Utilities for generating Meshes.
    /// </summary>
    public static class MeshGeneration
    {
        /// <summary>
        ///     Creates a new Mesh on behalf of the given View.
        ///     The Mesh is destroyed when the View is discarded.
        /// </summary>
        /// <param name="name">The debug name of the Mesh.</param>
        /// <param name="onBehalfOf">The owner of the Mesh.</param>
        public static Mesh BorrowMesh(string name, View onBehalfOf)
        {
            var mesh = new Mesh { name = name };

            // The mesh is destroyed only through this listener, so a caller must not destroy it
            // again or keep using it after the view is discarded.
            onBehalfOf.ListenTo(View.Events.AfterViewDiscarded, () => UnityEngine.Object.Destroy(mesh), onBehalfOf);

            return mesh;
        }

        /// <summary>
        ///     Creates a new Mesh on behalf of the given Model.
        ///     The Mesh is destroyed when the Model is discarded.
        /// </summary>
        /// <param name="name">The debug name of the Mesh.</param>
        /// <param name="onBehalfOf">The owner of the Mesh.</param>
        public static Mesh BorrowMesh(string name, Model onBehalfOf)
        {
            var mesh = new Mesh { name = name };

            onBehalfOf.ListenTo(Model.Events.AfterDiscarded, () => UnityEngine.Object.Destroy(mesh), onBehalfOf);

            return mesh;
        }

        /// <summary>
        ///     Creates a new GameObject with a MeshFilter and MeshRenderer, and initialises its fields.
        /// </summary>
        /// <param name="mesh">The Mesh to set.</param>
        /// <param name="material">The Materail to set.</param>
        /// <param name="parent">An optional parent.</param>
        /// <param name="layer">An optional GameObject layer.</param>
        /// <returns>A new GameObject.</returns>
        public static GameObject CreateGameObjectForRendering(Mesh mesh, Material material, Transform parent = null,
            int layer = 0)
        {
            var go = new GameObject(mesh.name, typeof(MeshFilter), typeof(MeshRenderer));

            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            // Shadows are turned off because these meshes are visual overlays.
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;

            go.layer = layer;

            if (parent != null)
            {
                // SetParent with false keeps local coordinates, so the mesh sits relative to the
                // parent instead of keeping its world position.
                go.transform.SetParent(parent, false);
            }

            return go;
        }


        /// <summary>
        ///     Translates a Mesh by a world space offset.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="offset">The offset</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh Translate(this Mesh mesh, Vector3 offset)
        {
            Vector3[] vertices = mesh.vertices;
            int count = vertices.Length;
            for (var i = 0; i < count; i++)
            {
                vertices[i] += offset;
            }

            mesh.vertices = vertices;

            // Vertices are changed in place, so the bounds must be recalculated, or culling will
            // use the old extent.
            mesh.RecalculateBounds();

            return mesh;
        }


        /// <summary>
        ///     Scales a Mesh by a scale factor.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="scale">The scale factor.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh Scale(this Mesh mesh, float scale)
        {
            return Scale(mesh, Vector3.one * scale);
        }


        /// <summary>
        ///     Scales a Mesh by a Vector3.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="scale">The scale factors.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh Scale(this Mesh mesh, Vector3 scale)
        {
            Vector3[] vertices = mesh.vertices;
            int count = vertices.Length;
            for (var i = 0; i < count; i++)
            {
                vertices[i] = Vector3.Scale(vertices[i], scale);
            }

            mesh.vertices = vertices;

            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        ///     Transforms the UV coordinates using a function.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="transformFn">The transform function.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh TransformUV(this Mesh mesh, Func<Vector2, Vector2> transformFn)
        {
            // Only UV channel 0 is remapped. The bounds are not affected by UVs, so they are not
            // recalculated.
            Vector2[] uvs = mesh.uv.Select(transformFn).ToArray();
            mesh.uv = uvs;

            return mesh;
        }

        /// <summary>
        ///     Generates a disc Mesh in the XY plane.
        ///     Could be more efficient as a quad, but is useful for research to avoid having to write more code.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="radius">The disc radius.</param>
        /// <param name="maxSegmentLength">The maximum segment length.</param>
        /// <param name="generateUV">Whether to generate UV.</param>
        /// <returns>A mutated mesh.</returns>
        public static Mesh GenerateDisc(this Mesh mesh, float radius, float maxSegmentLength, bool generateUV = false)
        {
            // Segment count is the circumference divided by the maximum segment length, rounded
            // up. For radius 10 and max length 5 this gives ceil(62.83 / 5) = 13 segments.
            int segments = Mathf.CeilToInt(radius * Mathf.PI * 2 / maxSegmentLength);

            // At least 6 segments are always used, so a large maxSegmentLength still gives a
            // hexagon rather than a degenerate shape.
            if (segments < 6)
            {
                segments = 6;
            }

            int vertexCount = segments + 1;

            var angle = 0f;
            float angleStep = 2f * Mathf.PI / segments;

            var verts = new Vector3[vertexCount];
            Vector2[] uvs = generateUV ? new Vector2[vertexCount] : null;

            verts[0] = Vector3.zero;

            var uvCenter = new Vector2(0.5f, 0.5f);
            for (var i = 1; i < vertexCount; i++)
            {
                // Points start at (-1, 0) and run from there; UVs map the unit circle into the
                // 0..1 square around (0.5, 0.5).
                var normalisedVertex = new Vector2(-Mathf.Cos(angle), -Mathf.Sin(angle));

                if (generateUV)
                {
                    uvs![i] = (normalisedVertex * 0.5f) + uvCenter;
                }

                verts[i] = normalisedVertex * radius;
                angle += angleStep;
            }

            mesh.vertices = verts;
            if (generateUV)
            {
                mesh.uv = uvs;
            }

            int indexCount = segments * 3;
            var indices = new int[indexCount];
            var second = 1;
            for (int i = 0; i < indexCount;)
            {
                indices[i++] = 0;
                indices[i++] = second;
                indices[i++] = ++second;
            }

            // The loop links the last triangle to vertex segments+1, one past the end; pointing it
            // back to vertex 1 closes the fan. With 6 segments, the last triangle becomes (0, 6,
            // 1) instead of (0, 6, 7).
            indices[indexCount - 1] = 1;

            mesh.SetIndices(indices, MeshTopology.Triangles, 0);

            return mesh;
        }

        /// <summary>
        ///     Generates a ring Mesh in the XY plane.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="innerRadius">The inner radius.</param>
        /// <param name="outerRadius">The outer radius.</param>
        /// <param name="maxSegmentLength">The maximum allowed length of any segment.</param>
        /// <param name="vRepeats">The number of times the V UV texture coordinate repeats around the ring.</param>
        /// <param name="generateUV">Whether to generate UV.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh GenerateRing(this Mesh mesh, float innerRadius, float outerRadius, float maxSegmentLength,
            float vRepeats = 1f, bool generateUV = false)
        {
            return GenerateSubdividedRing(mesh, innerRadius, outerRadius, 2, maxSegmentLength, vRepeats, generateUV);
        }

        /// <summary>
        ///     Generates a ring Mesh in the XY plane.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="innerRadius">The inner radius.</param>
        /// <param name="outerRadius">The outer radius.</param>
        /// <param name="divisions">The number of vertices (inner, ..., outer) that subdivide the mesh radially.</param>
        /// <param name="maxSegmentLength">The maximum allowed length of any segment.</param>
        /// <param name="vRepeats">The number of times the V UV texture coordinate repeats around the ring.</param>
        /// <param name="generateUV">Whether to generate UV.</param>
        /// <param name="arcStart">The start of the arc of the ring, in radians.</param>
        /// <param name="arcEnd">The end of the arc of the ring, in radians.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh GenerateSubdividedRing(this Mesh mesh, float innerRadius, float outerRadius, int divisions,
            float maxSegmentLength, float vRepeats = 1f, bool generateUV = false, float arcStart = 0,
            float arcEnd = Mathf.PI * 2f)
        {
            // The arc length uses the outer radius, so the outer edge is the one held to
            // maxSegmentLength. For a full ring of radius 2 with max length 1 this is ceil(12.57)
            // = 13 segments.
            int segments = Mathf.CeilToInt(outerRadius * (arcEnd - arcStart) / maxSegmentLength);

            if (segments < 6)
            {
                segments = 6;
            }

            // There is one layer of vertices per segment boundary, one more than the segment
            // count, and each layer holds `divisions` vertices from inner to outer radius.
            // divisions must be at least 2, or the UV and radius steps divide by zero.
            int vertexCount = (segments + 1) * divisions;

            var angle = arcStart;
            float angleStep = (arcEnd - arcStart) / segments;

            var verts = new Vector3[vertexCount];
            Vector2[] uvs = generateUV ? new Vector2[vertexCount] : null;

            // Ring is generated in layers, which are interpreted as raster lines.
            float rasterLine = 0;
            // V advances by vRepeats / segments per layer and keeps rising, so the texture repeats
            // vRepeats times around the arc.
            float rasterLineStep = vRepeats / segments;
            float uvXStep = 1f / (divisions - 1);

            // Distance between each vertex of a ring.
            float innerRingStep = (outerRadius - innerRadius) / (divisions - 1);

            var vertI = 0;
            // Generate each ring layer with (divisions) vertices per layer. ((segments)+1) layers, versus (divisions) rings.
            for (var j = 0; j < segments; j++)
            {
                float uvX = 0;

                var radiusI = innerRadius;

                var step = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

                for (var i = 0; i < divisions; i++)
                {
                    if (generateUV)
                    {
                        uvs![vertI] = new Vector2(uvX, rasterLine);
                        uvX += uvXStep;
                    }

                    verts[vertI++] = step * radiusI;
                    radiusI += innerRingStep;
                }

                // V continues past 1, and the texture's repeat wrap mode tiles it.
                rasterLine += rasterLineStep;
                angle += angleStep;
            }

            // The last layer is placed at arcEnd itself rather than at the accumulated angle, so
            // float drift cannot leave a gap at the end. Its V is fixed at vRepeats so the final
            // strip runs up to the end of the last repeat.
            float uvXx = 0f;

            float radiusIx = innerRadius;
            var stepx = new Vector2(Mathf.Cos(arcEnd), Mathf.Sin(arcEnd));

            for (var i = 0; i < divisions; i++)
            {
                if (generateUV)
                {
                    uvs![vertI] = new Vector2(uvXx, vRepeats);
                    uvXx += uvXStep;
                }

                verts[vertI++] = stepx * radiusIx;
                radiusIx += innerRingStep;
            }

            mesh.vertices = verts;
            if (generateUV)
            {
                mesh.uv = uvs;
            }

            // Each segment has divisions-1 quads, and each quad is two triangles of three indices.
            int indexCount = segments * (divisions - 1) * 2 * 3;
            var indices = new int[indexCount];


            int ind = 0;
            for (var i = 0; i < indexCount;)
            {
                // Layer ind starts at vertex ind*divisions. The next layer is `divisions` further
                // on, so j+divisions is the same radial step one layer on.
                int offset = ind * divisions;
                for (int j = offset, lim = offset + (divisions - 2); j <= lim; j++)
                {
                    indices[i++] = j;
                    indices[i++] = j + divisions;
                    indices[i++] = j + divisions + 1;

                    indices[i++] = j;
                    indices[i++] = j + divisions + 1;
                    indices[i++] = j + 1;
                }

                ind++;
            }

            mesh.SetIndices(indices, MeshTopology.Triangles, 0);

            return mesh;
        }

        /// <summary>
        /// Builds a UV sphere with (stacks+1) rows of (slices+1) vertices. The first and last
        /// vertex of each row share a position but have U 0 and 1, so the texture seam has its own
        /// vertices.
        /// </summary>
        public static Mesh GenerateUVSphere(this Mesh mesh, float radius, int stacks, int slices)
        {
            var frontVertices = new List<Vector3>();
            var frontNormals = new List<Vector3>();
            var frontTangents = new List<Vector4>();
            var frontUvs = new List<Vector2>();

            // step between slices
            float sliceStep = 1f / slices;

            // stack step
            float stackStep = 1f / stacks;

            // angle step around
            float angleStep = 2f * Mathf.PI / slices;

            // angle step up and down
            float angleStackStep = Mathf.PI / stacks;

            // Latitude starts at the south pole (-PI/2) and climbs PI/stacks per row up to the
            // north pole.
            float angleXZ = -Mathf.PI / 2;

            var uvY = 0f;

            for (var j = 0; j <= stacks; j++)
            {
                float uStep = 0f;
                float angleY = 0f;

                float sinXZ = Mathf.Sin(angleXZ);
                float cosXZ = Mathf.Cos(angleXZ);

                for (var i = 0; i <= slices; i++)
                {
                    // calc vertex for unit sphere
                    var vertex = new Vector3(Mathf.Cos(angleY) * cosXZ, sinXZ, Mathf.Sin(angleY) * cosXZ);

                    // The tangent follows the direction of increasing longitude around the Y axis,
                    // with w = 1. At the poles x and z are near zero, so the normalised tangent
                    // there is not well defined.
                    Vector3 tangent = new Vector4(-vertex.z, 0, vertex.x, 1);

                    // add vertex to lists
                    frontVertices.Add(vertex * radius);
                    frontNormals.Add(vertex.normalized);
                    frontTangents.Add((Vector4)tangent.normalized + new Vector4(0, 0, 0, 1));

                    // add uv coordinates: (uStep, vStep)
                    frontUvs.Add(new Vector2(uStep, uvY));

                    // step u
                    uStep += sliceStep;

                    // step the angle around
                    angleY += angleStep;
                }

                // step v
                uvY += stackStep;

                // step the angle up/down
                angleXZ += angleStackStep;
            }

            var indices = new List<int>();
            int verticesPerColumn = slices + 1;
            var firstVertexOfRow = 0;
            // The diagonal of each quad switches direction from one quad to the next.
            bool tristrip = false;

            for (var j = 0; j < stacks; j++)
            {
                for (var i = 0; i < slices; i++)
                {
                    if (tristrip)
                    {
                        indices.Add(firstVertexOfRow);
                        indices.Add(firstVertexOfRow + verticesPerColumn);
                        indices.Add(firstVertexOfRow + 1);

                        indices.Add(firstVertexOfRow + 1);
                        indices.Add(firstVertexOfRow + verticesPerColumn);
                        indices.Add(firstVertexOfRow + verticesPerColumn + 1);
                    }
                    else
                    {
                        indices.Add(firstVertexOfRow);
                        indices.Add(firstVertexOfRow + verticesPerColumn + 1);
                        indices.Add(firstVertexOfRow + 1);

                        indices.Add(firstVertexOfRow);
                        indices.Add(firstVertexOfRow + verticesPerColumn);
                        indices.Add(firstVertexOfRow + verticesPerColumn + 1);
                    }

                    tristrip = !tristrip;

                    firstVertexOfRow++;
                }

                // With an even slice count the switch is flipped once more per row, so each row
                // starts opposite to the row below, giving a checkerboard of diagonals.
                if (slices % 2 == 0)
                {
                    tristrip = !tristrip;
                }

                // This skips the duplicated seam vertex at the end of each row, so the next row
                // starts at its own first vertex.
                firstVertexOfRow++;
            }

            mesh.SetVertices(frontVertices);
            mesh.SetUVs(0, frontUvs);
            mesh.SetNormals(frontNormals);
            mesh.SetTangents(frontTangents);
            // The final true recalculates the bounds from the vertices just set.
            mesh.SetIndices(indices, MeshTopology.Triangles, 0, true);

            return mesh;
        }


        /// <summary>
        ///     Generates a quad on the XY plane of the given width and height, centred on (0, 0).
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="width">The width of the quad.</param>
        /// <param name="height">The height of the quad.</param>
        /// <param name="generateUV">Whether to generate uv.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh GenerateXYQuad(this Mesh mesh, float width, float height, bool generateUV = true)
        {
            // Corners are listed clockwise from bottom-left, and the UVs below match them one for
            // one.
            float hw = width * 0.5f;
            float hh = height * 0.5f;

            var vertices = new Vector3[] {
                new(-hw, -hh, 0),
                new(-hw, hh, 0),
                new(hw, hh, 0),
                new(hw, -hh, 0)
            };

            var uv = new Vector2[] {
                new(0, 0),
                new(0, 1),
                new(1, 1),
                new(1, 0)
            };
            int[] indices = {
                0, 1, 2,
                0, 2, 3
            };

            mesh.vertices = vertices;
            mesh.uv = uv;

            mesh.SetIndices(indices, MeshTopology.Triangles, 0);

            return mesh;
        }

        /// <summary>
        ///     Turns a polygon defined by the points of its border into a mesh by creating a triangle for each edge, sharing
        ///     one vertex in the center of the mesh.
        /// </summary>
        /// <param name="mesh">A possibly reused mesh object to generate into.</param>
        /// <param name="edgePoints">The border to generate from.</param>
        /// <returns>A mutated mesh.</returns>
        public static Mesh GenerateFanMesh(this Mesh mesh, IReadOnlyList<Vector2> edgePoints)
        {
            var meshVertices = new List<Vector3>();

            // Every border point joins the centroid, so the result is only correct for shapes the
            // centroid can see all edges from, such as convex polygons.
            Vector2 centroid = edgePoints.Centroid();

            // Centroid
            meshVertices.Add(centroid);

            // Border
            meshVertices.AddRange(edgePoints.Select(v => (Vector3)v));
            mesh.SetVertices(meshVertices);

            var meshIndices = new List<int>();
            // This makes triangles (0, i, i+1) for consecutive border points. The closing triangle
            // after the loop joins the last point back to the first.
            for (var i = 1; i < (meshVertices.Count - 1); i++)
            {
                meshIndices.Add(0);
                meshIndices.Add(i);
                meshIndices.Add(i + 1);
            }

            // edgePoints needs at least two points. With none, this triangle indexes past the
            // vertex list.
            meshIndices.Add(0);
            meshIndices.Add(meshVertices.Count - 1);
            meshIndices.Add(1);

            mesh.SetTriangles(meshIndices, 0);

            return mesh;
        }

        /// <summary>
        ///     Similar to a fan mesh, but two-dimensional; that is, an inset band of triangle-pairs (quads) all facing the same
        ///     direction.
        /// </summary>
        /// <param name="mesh">A possibly reused mesh object to generate into.</param>
        /// <param name="edgePoints">The border to generate from.</param>
        /// <param name="insetWidth">The distance from the edge to the first row of the border.</param>
        /// <returns>A mutated mesh.</returns>
        public static Mesh GenerateFanMeshWithEdgeInset(this Mesh mesh, IReadOnlyList<Vector2> edgePoints, float insetWidth)
        {
            var meshVertices = new List<Vector3>();

            Vector2 centroid = edgePoints.Centroid();
            int edgeCount = edgePoints.Count;

            // Centroid
            meshVertices.Add(centroid);

            // Each inset point moves insetWidth toward the centroid. A point that lies on the
            // centroid gets a zero direction and stays where it is.
            IEnumerable<Vector2> inset = edgePoints.Select(p => p + ((centroid - p).normalized * insetWidth));

            // Inner border
            meshVertices.AddRange(inset.Select(v => (Vector3)v));

            // Border
            meshVertices.AddRange(edgePoints.Select(v => (Vector3)v));
            mesh.SetVertices(meshVertices);

            var meshUVs = new List<Vector2>();
            // The centroid and inset ring get V 0 and the outer border gets V 1, so V grows across
            // the band toward the edge.
            meshUVs.AddRange(Enumerable.Repeat(Vector2.zero, edgeCount + 1));
            meshUVs.AddRange(Enumerable.Repeat(Vector2.up, edgeCount));
            mesh.SetUVs(0, meshUVs);


            var meshIndices = new List<int>();
            for (var i = 1; i <= edgeCount; i++)
            {
                meshIndices.Add(0);
                meshIndices.Add(i);
                // Writing the next index as (i % edgeCount) + 1 wraps the last inner point back to
                // index 1.
                meshIndices.Add((i % edgeCount) + 1);
            }

            for (var i = 1; i <= edgeCount; i++)
            {
                int i1 = i;
                int i2 = i % edgeCount + 1;
                // Adding edgeCount maps an inner ring index to the matching outer border index.
                int i3 = i1 + edgeCount;
                int i4 = i2 + edgeCount;

                meshIndices.Add(i1);
                meshIndices.Add(i3);
                meshIndices.Add(i4);

                meshIndices.Add(i1);
                meshIndices.Add(i4);
                meshIndices.Add(i2);
            }

            mesh.SetTriangles(meshIndices, 0);

            return mesh;
        }

        /// <summary>
        ///     Generates a long quad of the given width and length centred on (0, 0), along the XZ plane.
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="width">The width of the quad.</param>
        /// <param name="length">The length of the quad.</param>
        /// <param name="generateUV">Whether to generate UV.</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh GenerateLineQuad(this Mesh mesh, float width, float length = 1f, bool generateUV = true)
        {
            return GenerateSegmentedLineQuad(mesh, width, length, 2, generateUV);
        }

        /// <summary>
        ///     Generates a hard-line quad into the given vector space.
        ///     Space is defined using two vectors:
        ///     Along (the length of the line).
        ///     Across (the width of the line).
        /// </summary>
        /// <param name="mesh">The Mesh.</param>
        /// <param name="width">The width of the quad.</param>
        /// <param name="length">The length of the quad.</param>
        /// <param name="steps">The number of steps along.</param>
        /// <param name="generateUV">Whether to generate UV.</param>
        /// <param name="along">The along vector, defaults to Vector3.Forward</param>
        /// <param name="across">The across vector, defaults to Vector3.Right</param>
        /// <returns>A mutated Mesh.</returns>
        public static Mesh GenerateSegmentedLineQuad(this Mesh mesh, float width, float length, int steps,
            bool generateUV = true, Vector3? along = null, Vector3? across = null)
        {
            Vector3 alongUnwrapped = along ?? Vector3.forward;
            Vector3 acrossUnwrapped = across ?? Vector3.right;

            // Each step along the line adds a left and right vertex pair. steps must be at least
            // 2, since both step sizes divide by steps - 1.
            int vertexCount = steps * 2;

            var vertices = new Vector3[vertexCount];
            Vector2[] uv = generateUV ? new Vector2[vertexCount] : null;

            float hw = width * 0.5f;

            var alongStep = 0f;
            // With length 10 and steps 3, the rows sit at 0, 5 and 10 along, so the line starts at
            // the origin rather than being centred on it.
            float alongLengthStep = length / (steps - 1);

            float uvYStep = 0f;
            float uvYIncrement = 1f / (steps - 1);

            for (var i = 0; i < vertexCount;)
            {
                Vector3 alongStepVec = alongStep * alongUnwrapped;
                Vector3 acrossStepVec = hw * acrossUnwrapped;

                if (generateUV)
                {
                    uv![i] = new Vector2(0, uvYStep);
                }

                vertices[i++] = (-acrossStepVec) + alongStepVec;
                if (generateUV)
                {
                    uv![i] = new Vector2(1, uvYStep);
                }

                vertices[i++] = acrossStepVec + alongStepVec;

                alongStep += alongLengthStep;
                uvYStep += uvYIncrement;
            }

            mesh.vertices = vertices;
            if (generateUV)
            {
                mesh.uv = uv;
            }

            int indexCount = ((steps - 1) * 2 * 3);
            var indices = new int[indexCount];

            var ind = 0;
            // Each quad joins pair ind (left, right) to the next pair (ind+2, ind+3) with two
            // triangles.
            for (var i = 0; i < indexCount;)
            {
                indices[i++] = ind;
                indices[i++] = ind + 2;
                indices[i++] = ind + 3;

                indices[i++] = ind;
                indices[i++] = ind + 3;
                indices[i++] = ind + 1;

                ind += 2;
            }

            mesh.SetIndices(indices, MeshTopology.Triangles, 0);

            return mesh;
        }


        /// <summary>
        /// Shared per-point corner UVs and triangle offsets, used below to build one quad for each
        /// billboarded point.
        /// </summary>
        private static readonly Vector2[] QuadUV =
        {
            new(0, 0),
            new(0, 1),
            new(1, 1),
            new(1, 0)
        };

        private static readonly int[] QuadTriOffsets =
        {
            0, 1, 2,
            0, 2, 3
        };


        /// <summary>
        ///     Generates a Mesh containing a series of billboarded points at the given coordinates, with a Color.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="coordinates">The points to be generated facing the camera.</param>
        /// <param name="colorData">Optional color data for each fragment.</param>
        /// <returns>A mutated mesh.</returns>
        public static Mesh GenerateBillboardedPoints(this Mesh mesh, ICollection<Vector3> coordinates,
            ICollection<Color> colorData = null)
        {
            int count = coordinates.Count;

            int vertexCount = count * 4;
            int indexCount = count * 6;

            var vertices = new Vector3[vertexCount];
            var meshUV = new Vector2[vertexCount];
            var indices = new int[indexCount];

            var i = 0;
            foreach (Vector3 coord in coordinates)
            {
                for (var v = 0; v < 4; v++)
                {
                    // All four corners sit at the same position, so the quad has zero size. A
                    // shader is expected to spread the corners apart using the UV, and will see
                    // nothing without it.
                    vertices[i] = coord;
                    meshUV[i++] = QuadUV[v];
                }
            }

            Color[] colors = null;
            if (colorData != null)
            {
                // Each color is copied to all four corners of its point, so the counts must match
                // one for one.
                if (colorData.Count != coordinates.Count)
                {
                    throw new InvalidOperationException("'coordinates' and 'colorData' must be of equal length");
                }

                var colorI = 0;
                colors = new Color[vertexCount];
                foreach (Color c in colorData)
                {
                    for (var v = 0; v < 4; v++)
                    {
                        colors[colorI++] = c;
                    }
                }
            }

            var j = 0;
            // Corner i+QuadTriOffsets[k] follows the same winding as the corner order in QuadUV.
            for (i = 0; i < vertexCount; i += 4)
            {
                for (var k = 0; k < 6; k++)
                {
                    indices[j++] = i + QuadTriOffsets[k];
                }
            }

            mesh.vertices = vertices;
            mesh.uv = meshUV;
            if (colors != null)
            {
                mesh.colors = colors;
            }

            mesh.SetIndices(indices, MeshTopology.Triangles, 0);

            return mesh;
        }
    }
}
