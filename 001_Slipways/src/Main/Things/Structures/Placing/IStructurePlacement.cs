using Meve.Worlds.Models;
using Slipways.General.Permissions;
using UnityEngine;


namespace Slipways.Main.Things.Structures.Placing {
	/// <summary>
	/// Something that describes rules about the initial placement of structures/anchors
	/// </summary>
	public interface IStructurePlacement : IModel
	{
		/// <summary>
		/// Given a position from the player's mouse, return an actual position to build the structure. The given position is the mouse position, which is not necessarily
		/// actually where the object will be placed (like, if we are going to snap to the tile ).
		/// </summary>
		Vector2 MouseToActualPosition(Vector2 position, PlannedStructure structure);
		/// <summary>
		/// Given an actual position, return whether or not the structure/anchor is allowed to be built there (and if not, why not)
		/// </summary>
		Permission IsLocationPermitted(Vector2 position, PlannedStructure structure);
		/// <summary>
		/// Given a potential **actual** position (which will have been returned from MouseToActualPosition), figure out what we'd like the rotation to be.
		/// NULL means we don't care.
		/// </summary>
		float? RotationAt(Vector2 position, PlannedStructure structure);
	}
}
