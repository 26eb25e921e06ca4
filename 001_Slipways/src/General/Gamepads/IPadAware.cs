using System;
using System.Collections.Generic;
using Meve.Worlds.UI.Events;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using UnityEngine;

namespace Slipways.General.Gamepads
{
    /// <summary>
    /// Makes a <see cref="T:UnityEngine.GameObject">GameObject</see> able to handle (some) gamepad input.
    /// A PadAware is considered Active after it has registered at least one <see cref="P:Slipways.General.Gamepads.IPadAware.HandledInputs">HandledInput</see>
    /// with the <see cref="T:Slipways.General.Gamepads.PadCursorControl">PadCursorControl</see>. An active object will be scanned by
    /// <see cref="T:Slipways.General.Gamepads.PadCursorControl.IsPadAwareActive">IsPadAwareActive</see>.
    /// A PadAware can declare events to trigger in its subtree to find targets for input.
    /// </summary>
    /// <see cref="Slipways.General.Gamepads.PadAware"/>
    /// <see cref="Slipways.General.Gamepads.PadCursorControl"/>
    public interface IPadAware : IUIAware, IListenerOwner
    {
        /// <summary>
        /// Children of this PadAware.
        /// </summary>
        IReadOnlyList<IPadAware> Children { get; }

        /// <summary>
        /// Parent of this PadAware.
        /// </summary>
        IPadAware Parent { get; set; }

        /// <summary>
        /// All of the <see cref="T:Slipways.General.Gamepads.Inputs.PadInput">PadInput</see>s handled by this PadAware. If an Input
        /// returns anything but it's default value, it processes that input.
        /// </summary>
        IReadOnlyList<PadInput> HandledInputs { get; }

        /// <summary>
        /// An enumeration of all PadAware objects in the subtree interested in a particular event.
        /// </summary>
        /// <param name="evt">The event to question interest in.</param>
        IEnumerable<IPadAware> InterestedInSubtree(UIEvent evt);

        /// <summary>
        /// An enumeration of all the hints sent by objects in this subtree.
        /// </summary>
        IEnumerable<InputHint> HintsInSubtree();

        /// <summary>
        /// Does something when this <see cref="T:Slipways.General.Gamepads.IPadAware">IPadAware</see> is disposed.
        /// </summary>
        /// <param name="callback">Action to take.</param>
        /// <param name="owner">Clean up this action after the owner is disposed.</param>
        void ListenToDiscard(Action callback, IListenerOwner owner);

        /// <summary>
        /// The transform scanned for gamepad navigation targets, which may differ from Area.
        /// </summary>
        Transform NavArea { get; }

        /// <summary>
        /// Should be scanned when narrowing down the area for this PadAware.
        /// </summary>
        Transform Area { get; }

        /// <summary>
        /// Whether this PadAware wants to be targeted by default.
        /// </summary>
        bool WantsDefault { get; }

        /// <summary>
        /// Owner of this PadAware.
        /// </summary>
        IEventSource Owner { get; }
    }
}
