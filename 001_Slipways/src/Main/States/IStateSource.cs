using Meve.Worlds.Models;

namespace Slipways.Main.States
{
    /// <summary>
    /// A model that requests overrides to the game state.
    /// </summary>
    public interface IStateSource : IModel
    {
        /// <summary>
        /// The game state overrides this source wants.
        /// </summary>
        GameStateOverrides DesiredGameState();
    }
}
