/*
 * Clears fog at once, with no animation, by having FogOfWar draw a circle of radius 5000 around
 * the origin when initialized; it reports every point as discovered.
 */
using Meve.Worlds;
using Meve.Worlds.Models;
using UnityEngine;

namespace Slipways.Main.Things.Fogs
{
		/// <summary>
		/// Will immediately remove all fog.
		/// </summary>
		public class CompleteFogRemover : Model, IFogRemover
		{
				public Vector2 Position => Vector2.zero;
				public float DiscoveryRadius => 5000f;

				public Material? ConfigureAndReturnShapingMaterial() => null;

				public bool IsPointDiscovered(Vector2 point, float radius) => true;

				protected override void OnInitialize()
				{
						World.Only<FogOfWar>().ImmediateDiscover(this);
				}
		}
}
