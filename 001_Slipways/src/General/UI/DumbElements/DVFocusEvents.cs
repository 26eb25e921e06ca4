using Slipways.General.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Slipways.General.UI.DumbElements;

/// <summary>
/// Raises Unity events when this element gains or loses selection focus.
/// </summary>
public class DVFocusEvents : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public UnityEngine.Events.UnityEvent onFocus = new();
    public UnityEngine.Events.UnityEvent onUnfocus = new();
    
    /// <summary>
    /// Both events fire only through Unity's selection system, not through Meve events.
    /// </summary>
    public void OnSelect(BaseEventData eventData) => onFocus.Invoke();
    public void OnDeselect(BaseEventData eventData) => onUnfocus.Invoke();
}
