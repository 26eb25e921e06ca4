using Meve.Worlds.Events;
using Meve.Worlds.Models;

namespace Slipways.General.Timing
{
    /// <summary>
    /// A mixin for a <see cref="T:Meve.Worlds.Models.IModel">IModel</see> that wants to be notified whenever real application time passes.
    /// </summary>
    public interface IRealtimeDependent : IModel
    {
        /// <summary>
        /// Call to communicate when application time has passed.
        /// </summary>
        /// <param name="dt">Application time passed, in seconds.</param>
        void RealtimePassed(float dt);
    }
}
