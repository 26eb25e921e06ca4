using System.Collections.Generic;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.Main.Indexing;
using UnityEngine;

namespace Slipways.Main.Things.Obstructions {

	/// <summary>
	/// a thing that blocks/obstructs either connections or other objects.  Used for anchors and gas signatures.
	/// </summary>
	public interface IObstruction : IModel, IEventSource, IListenerOwner
	{
		/// <summary>
		/// model that created the obstruction
		/// </summary>
		IModel Owner { get; }
		/// <summary>
		/// Geometry used for overlap tests against links and objects; SeparationVector and
		/// FOWCheckPoints are computed from the obstruction's placement, so Shape should describe
		/// that same area.
		/// </summary>
		CollidingShape Shape { get; }
		/// <summary>
		/// whether or not the obstruction obstructs connections on the given channel
		/// </summary>
		bool ObstructsConnections(int channel);
		/// <summary>
		/// whether or not the obstruction obstructs objects
		/// </summary>
		bool ObstructsObjects();
		/// <summary>
		/// the minimum vector that a colliding object should move to move out of the obstruction.
		/// </summary>
		/// <param name="objectCenter">the current center of the colliding object</param>
		/// <param name="radius">the radius of the colliding object</param>
		Vector2 SeparationVector(Vector2 objectCenter, float radius);
		/// <summary>
		/// If this structure would obscure the player's view of certain points on the map, those points from this enumerator.
		/// </summary>
		IEnumerable<Vector2> FOWCheckPoints();
	}
}
