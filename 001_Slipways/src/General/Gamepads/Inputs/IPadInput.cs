using System;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using UnityEngine;

namespace Slipways.General.Gamepads.Inputs
{
    /// <summary>
    /// An input handled by a PadAware. Rarely implemented on it's own.
    /// </summary>
    public interface IPadInput<TEventType>
    {
        /// <summary>
        /// Action to take when this input is activated.
        /// </summary>
        Func<TEventType, UIResult> Callback { get; set; }
    }
}
