using System;

namespace Slipways.Main.Things.Nodes.Needs
{
    /// <summary>
    /// Action to take when a process wants to satisfy a need with connections.
    /// </summary>
    [Flags]
    public enum NeedTriggerResult
    {
        /// <summary>
        /// Should not establish a connection to satisfy this need.
        /// </summary>
        DoNothing = 0,

        /// <summary>
        /// Should establish a connection to satisfy this need.
        /// </summary>
        EstablishRoute = 1,

        /// <summary>
        /// Mark the trigger event as used. This means the same event won't trigger the process again.
        /// </summary>
        MarkTriggerAsUsed = 2,

        /// <summary>
        /// Do both actions.
        /// </summary>
        MarkAndEstablish = MarkTriggerAsUsed | EstablishRoute
    }
}
