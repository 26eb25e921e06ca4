/*
 * Wraps a Unity button so every click plays the button-click sound cue before running the caller's
 * action, and switches interactability together with an optional UIDisabler on the same object.
 */
using System;
using Slipways.General.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Slipways.General.UI.DumbElements;

/// <summary>
/// Play a "clappy clicky" sound when you click on things.
/// </summary>
public class DVButton : MonoBehaviour
{
    public Button unityButton = null!;

    public void OnClick(Action action)
    {
        // AddListener appends rather than replaces, so calling OnClick twice runs both actions and
        // plays the sound twice per click.
        unityButton.onClick.AddListener(() =>
        {
            SoundCue.ButtonClick.Play();
            action();
        });
    }

    public void SetEnabled(bool enabled)
    {
        unityButton.interactable = enabled;
        UIDisabler? disabler = GetComponent<UIDisabler>();
        if (disabler != null)
        {
            disabler.Switch(!enabled);
        }
    }
    
    private void WhenHighlighted() => SoundCue.ButtonHover.Play();
}
