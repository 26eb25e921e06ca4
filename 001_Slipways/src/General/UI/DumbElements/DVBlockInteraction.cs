using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using UnityEngine;

namespace Slipways.General.UI.DumbElements;

/// <summary>
/// A collider that will act as a block for mouse events in lower HVs.
/// Useful for modal dialogs and similar, where you don't want backround stuff to be events.
/// </summary>
public class DVBlockInteraction : MonoBehaviour, IUIAware
{
    /// <inheritdoc/>
    public UIResult Handle(UIEvent evt) => UIResult.NotHandledPreventFurther;
}
