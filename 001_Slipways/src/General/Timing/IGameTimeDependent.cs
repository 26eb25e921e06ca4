using Meve.Worlds.Events;
using Meve.Worlds.Models;

namespace Slipways.General.Timing
{
    /// <summary>
    /// A mixin for a <see cref="T:Meve.Worlds.Models.IModel">IModel</see> that wants to be notified whenever the game passes time.
    /// </summary>
    public interface IGameTimeDependent : IModel
    {
        /// <summary>
        /// Call to communicate when game time has passed.
        /// </summary>
        /// <param name="ticks">The amount of time that has passed, in game seconds.</param>
        void GameTimePassed(float ticks);
    }
}
