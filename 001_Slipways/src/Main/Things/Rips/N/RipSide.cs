using Meve.Worlds.Views;
using UnityEngine;
using Meve.Worlds.Events;
using Slipways.Main.Governing;
using Slipways.Main.Things.Rips.N.Views;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.UI;
using Slipways.General.UI;
using Slipways.General.GameData.Names;
using Slipways.General.Permissions;
using Slipways.Main.UI.Books;
using Slipways.Main.Colors;
using TMPro;
using Slipways.General.GameData.Costs;
using Meve.Randomizing;
using Slipways.Main.Things.Obstructions.Masking;
using Slipways.General.UI.Views.TooltipFactories;
using Slipways.General.UI.BlockLists;
using Slipways.Details.UI.HighDetails;


namespace Slipways.Main.Things.Rips.N {
	/// <summary>
	/// Names the two sides of a rip; nothing here ties either value to a direction on the map.
	/// </summary>
	public enum RipSide {
		/// <summary>
		/// Left-hand side.
		/// </summary>
		LHS,
		/// <summary>
		/// Right-hand side.
		/// </summary>
		RHS
	}
}
