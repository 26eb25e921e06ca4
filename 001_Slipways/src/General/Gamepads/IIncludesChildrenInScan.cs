using System.Collections.Generic;
using Meve.Worlds.Events;
using Meve.Worlds.Views;

namespace Slipways.General.Gamepads
{
    /// <summary>
    /// Indicates that should be included in PadAware scanning, but it's children should be included too.
    /// </summary>
    public interface IIncludesChildrenInScan : ISupportsPad, IView, IListenerOwner
    {
        /// <summary>
        /// Continue looking in these subtrees for more stuff to scan.
        /// </summary>
        IEnumerable<UnityEngine.Transform> ContinueFromHereWhenScanningPadAwares();
    }
}
