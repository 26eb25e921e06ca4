/*
 * Names the two sides of a rip as left-hand and right-hand; LHS, declared first, has value zero
 * and is the enum's default.
 */
using Meve.Worlds.Views;
using UnityEngine;
using Meve.Worlds.Events;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Obstructions;
using Slipways.General.UI;
using Slipways.General.Permissions;
using TMPro;
using Meve.Randomizing;
using Slipways.General.UI.BlockLists;


namespace Slipways.Main.Things.Rips.N {
	public enum RipSide {
		LHS,
		RHS
	}
}
