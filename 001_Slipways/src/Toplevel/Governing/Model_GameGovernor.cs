using Meve.Randomizing;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Newtonsoft.Json;
using Slipways.General.GameData;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Planets;

namespace Slipways.Toplevel.Governing
{
	/// <summary>
	/// The main contexts that the game can be in
	/// </summary>
	public enum GameContext {
		/// <summary>
		/// Scenario is running and its map is live.
		/// </summary>
		PlayingScenario,
		/// <summary>
		/// Outside a scenario, before play begins in the setup screens.
		/// </summary>
		InPreparationScreens
	}


	/// <summary>
	/// The Game Governor is the model that keeps track of properties that effect the entire game
	/// </summary>
	public interface IGameGovernor : IModel {
		/// <summary>
		/// The main game mode that the game is currently in
		/// </summary>
		GameContext GameContext { get; }
		/// <summary>
		/// Getting the base config for the game.
		/// </summary>
		GameConfig GameConfig { get; }
		/// <summary>
		/// The seed of the game
		/// </summary>
		long GameSeed { get; }
		/// <summary>
		/// Gets an RNG with the given tags, a general-purpose RNG for the game.  There can be other RNGS.
		/// Tags are not case-sensitive.
		/// </summary>
		IRNG RNG(params object[] tags);
	}



}
