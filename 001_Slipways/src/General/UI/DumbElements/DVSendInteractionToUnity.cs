using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using UnityEngine;

namespace Slipways.General.UI.DumbElements;

/// <summary>
/// A component that will receive Meve events, and pass interaction to Unity.
/// Unity's interaction doesn't require setting this up to receive it. Only works for
/// pointing to -- click events are calculated manually by Meve.
/// </summary>
public class DVSendInteractionToUnity : MonoBehaviour, IUIAware
{
    public UIResult Handle(UIEvent evt)
    {
        // Only pointing is intercepted, so Unity hover keeps working; clicks and other events pass
        // through.
        return evt is UIEPointTo ? UIResult.Handled : UIResult.Ignored;
    }
}
