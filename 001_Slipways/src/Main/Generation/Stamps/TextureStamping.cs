using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Generation.Stamps
{
	public static class TextureStamping
	{
		/// <summary>
		/// Iterate over this to get stamps positions, but additional stamps nearby to the border
		/// that should also be painted. This produces the effect that if part of the stamp would exceed the bounds of the
		/// uv space, it instead wraps around. This corrects texture stamping in unwrapped UV space to be displayed correctly
		/// on a sphere.
		/// </summary>
		public static IEnumerable<Stamp> WrapStamps(IEnumerable<Stamp> originals)
		{
			foreach (var stamp in originals)
			{
				yield return stamp;

				// Check if the stamp is close to the right or left border, and paint the same stamps on the other side.
				// Top and bottom borders are ignored as they are inherently distanced between each other if wrapped around.
				var distanceToEdge = Mathf.Max(stamp.size.x, stamp.size.y) * 0.5f;
				// A stamp near the right edge is also drawn one unit to the left; a stamp wider
				// than the whole texture can yield both copies.
				if (stamp.position.x + distanceToEdge > 1)
				{
					var wrapped = stamp;
					wrapped.position.x -= 1;
					yield return wrapped;
				}

				if (stamp.position.x - distanceToEdge < 0)
				{
					var wrapped = stamp;
					wrapped.position.x += 1;
					yield return wrapped;
				}
			}
		}

		
		
		/// <summary>
		/// Stamp positions are in 0..1 on both axes; the caller must pass stamps through WrapStamps
		/// first for seamless edges.
		/// </summary>
		public static void ApplyStamps(IEnumerable<Stamp> stamps, Material stampMaterial, RenderTexture texture)
		{
			RenderTexture.active = texture;
			GL.PushMatrix();
			GL.LoadOrtho();
			// Halves x so that positions scaled by 2 in GenerateVertices land back in 0..1, while
			// sizes are also halved horizontally, keeping stamps square on a 2:1 texture.
			GL.MultMatrix(Matrix4x4.Scale(new Vector3(0.5f, 1f, 1f)));
			stampMaterial.SetPass(0);

			GL.Begin(GL.QUADS);
			var vertices = new Vector3[4];
			var uvs = new Vector2[4];
			
			foreach (var stamp in stamps)
			{
				GenerateVertices(vertices, uvs, stamp);
				var color = stamp.vertexColor;

				GL.Color(color);
				GL.TexCoord(uvs[0]);
				GL.Vertex(vertices[0]);

				GL.Color(color);
				GL.TexCoord(uvs[1]);
				GL.Vertex(vertices[1]);
				
				GL.Color(color);
				GL.TexCoord(uvs[2]);
				GL.Vertex(vertices[2]);
				
				GL.Color(color);
				GL.TexCoord(uvs[3]);
				GL.Vertex(vertices[3]);
			}
			GL.End();

			GL.PopMatrix();
			// Reset so later rendering does not draw into this texture by accident.
			RenderTexture.active = null;
		}

		private static void GenerateVertices(Vector3[] vertices, Vector2[] uvs, Stamp stamp)
		{
			Vector3 position = Vector2.Scale(stamp.position, PosScale);
			var rotation = stamp.rotation;
			var size = stamp.size;

			for (var i = 0; i < 4; i++)
			{
				// Rotation is in degrees about the stamp centre.
				vertices[i] = position + Quaternion.Euler(0, 0, rotation) * (Vector2.Scale(Corners[i], size));

				uvs[i] = stamp.texPos + UVCorners[i] * stamp.texSize;
			}
		}
		
		private static readonly Vector3[] Corners = new Vector3[]
		{
			new Vector3(-0.5f, -0.5f, 0.0f ),
			new Vector3(-0.5f, 0.5f, 0.0f),
			new Vector3(0.5f, 0.5f, 0.0f),
			new Vector3(0.5f, -0.5f, 0.0f),
		};

		private static readonly Vector2[] UVCorners = new Vector2[]
		{
			new Vector2(-0.5f, -0.5f ),
			new Vector2(-0.5f, 0.5f),
			new Vector2(0.5f, 0.5f),
			new Vector2(0.5f, -0.5f),
		};
		
		private static readonly Vector2 PosScale = new Vector2(2.0f, 1.0f);

		public struct Stamp
		{
			public Vector2 position;
			public float rotation;
			public Vector2 size;
			public Color vertexColor;
			public Vector2 texPos;
			public Vector2 texSize;
		}
	}
}
