/*
 * Builds a fixed set of shared meshes once at initialization and keeps a string-keyed cache for
 * further meshes, so renderers fetch one mesh instance by property or by key instead of generating
 * their own. Each fixed mesh comes from a MeshGeneration helper applied to a mesh borrowed under a
 * name, with this model as owner. Cached meshes enter through Store, which names them and
 * registers them with ScenePurge. GrabOrGenerate builds and stores a mesh only when its key has no
 * live entry.
 */
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Rendering.Generators;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Rendering.Meshes
{
	[TransientAttribute]
	public class CommonMeshes : Model
	{
		private Dictionary<string, Mesh> _namedMeshes = new Dictionary<string, Mesh>();

		public Mesh NormalizedDisc { get; private set; }
		public Mesh PotentialRing { get; private set; }
		public Mesh SlipwayLine { get; private set; }
		public Mesh ShippingLane { get; private set; }
		public Mesh CloseupLane { get; private set; }
		public Mesh BendpointDisc { get; private set; }
		public Mesh NormalizedFullRing { get; private set; }
		public Mesh WallRay { get; private set; }

		protected override void OnInitialize()
		{
			NormalizedDisc = MeshGeneration.GenerateDisc(MeshGeneration.BorrowMesh("Disc", this), 1, 0.02f);

			PotentialRing = MeshGeneration.GenerateRing(
				MeshGeneration.BorrowMesh("PotentialRing", this),
				1f,
				1.4f,
				0.1f);

			// The UV remap stretches u from 0..1 to -2..2 and v from 0..1 to -1..1; for example u
			// 0.75 becomes 1.
			SlipwayLine = MeshGeneration.TransformUV(
				MeshGeneration.GenerateLineQuad(
					MeshGeneration.BorrowMesh("SlipwayLine", this),
					0.33f),
				uv => new Vector2(uv.x * 4f - 2f, uv.y * 2f - 1f));

			ShippingLane = MeshGeneration.TransformUV(
				MeshGeneration.GenerateSegmentedLineQuad(
					MeshGeneration.BorrowMesh("ShippingLane", this),
					.15f, 1f, 40),
				uv => new Vector2(uv.x * 2f - 1f, uv.y * 2f - 1f));

			CloseupLane = MeshGeneration.TransformUV(
				MeshGeneration.GenerateSegmentedLineQuad(
					MeshGeneration.BorrowMesh("ShippingLane", this),
					.15f, 1f, 40),
				uv => new Vector2(uv.x * 2f - 1f, uv.y));

			BendpointDisc = MeshGeneration.GenerateSubdividedRing(
				MeshGeneration.BorrowMesh("BendpointDisc", this),
				0, 0.65f, 6, 0.05f);

			NormalizedFullRing = MeshGeneration.GenerateRing(
				MeshGeneration.BorrowMesh("FullRing", this),
				0, 1, 0.02f);

			WallRay = MeshGeneration.GenerateLineQuad(
				MeshGeneration.BorrowMesh("WallRay", this),
				0.05f);
		}

		/// <summary>
		/// Overwrites any mesh already stored under the key, and gives the mesh the key as its name
		/// only if it has no name yet.
		/// </summary>
		public void Store(string key, Mesh mesh)
		{
			_namedMeshes[key] = mesh;
			if (string.IsNullOrEmpty(mesh.name))
			{
				mesh.name = key;
			}
			ScenePurge.Register(mesh);
		}

		public Mesh Grab(string key)
		{
			return _namedMeshes.GetOrDefault(key);
		}

		public Mesh GrabOrGenerate(string key, Func<Mesh> meshGenerator)
		{
			if (_namedMeshes.ContainsKey(key))
			{
				var current = _namedMeshes[key];
				// A stored entry that compares equal to null, such as a destroyed Unity mesh,
				// falls through and is regenerated and re-stored under the same key.
				if (current != null) return current;
			}
			var mesh = meshGenerator.Invoke();
			Store(key, mesh);
			return mesh;
		}
	}
}
