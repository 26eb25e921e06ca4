/*
 * Names a rip's two ends by the order they were clicked; Start, declared first, has value zero and
 * so is the default of an unset field.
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
	public enum RipEnd {
		Start,//the first clicked end
		End//the second clicked end
	}
}
