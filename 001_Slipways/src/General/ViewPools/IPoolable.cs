using UnityEngine;

namespace Slipways.General.ViewPools
{
    /// <summary>
    /// An object that can be kept and reused by a <see cref="ViewPool"/>.
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// The game object of this poolable.
        /// </summary>
        GameObject gameObject { get; }

        /// <summary>
        /// The pool this object belongs to.
        /// </summary>
        ViewPool Pool { get; set; }
    }
}
