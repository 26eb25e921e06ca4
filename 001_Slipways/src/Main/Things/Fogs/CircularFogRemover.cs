/*
 * Represents a saved circular fog remover at a fixed position. When created it has the single
 * FogOfWar reveal a growing circle of DiscoveryRadius. It returns no shaping material, so FogOfWar
 * draws it with its default circle material.
 */
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.Fogs
{
		/// <summary>
		/// A fog remover that removes fog in an expanding circular shape.
		/// </summary>
		[Transient]
		public class CircularFogRemover : Positioned, IFogRemover
		{
				[Saved] public float DiscoveryRadius { get; private set; }

				public CircularFogRemover(Vector2 position, float discoveryRadius) : base(position)
				{
						DiscoveryRadius = discoveryRadius;
				}

				protected override void OnCreate()
				{
						World.Only<FogOfWar>().AnimatedDiscover(this);
				}

				public Material? ConfigureAndReturnShapingMaterial()
				{
						return null;
				}

				public bool IsPointDiscovered(Vector2 point, float radius)
				{
						// The test uses the radius passed in, not DiscoveryRadius, and is strict:
						// with Position (3,4), point (0,0) and radius 5, 25 < 25 is false.
						return (Position - point).sqrMagnitude < radius * radius;
				}
		}
}
