using System;
using Meve.Worlds;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Saves{
	/// <summary>
	/// Some way to display how to load a game, by showing a previously saved save, OR a new game (pseudo-saves)
	/// </summary>
	public interface ILoadStartGameMode
	{
		/// <summary>
		/// A transform to use as an anchor to display things, like a modal confirmation
		/// </summary>
		RectTransform FindAnchorView(World world);
		/// <summary>
		/// The folder to load saves from
		/// </summary>
		string SaveFolder {get;}
		/// <summary>
		/// An action to run when the game can be started
		/// </summary>
		Action StartGameCallback {get;}
		/// <summary>
		/// The direction to pop the modal
		/// </summary>
		float PopDirection { get; }

	}
}
