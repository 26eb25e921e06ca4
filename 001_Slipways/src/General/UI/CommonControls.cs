/*
 * Keeps track of whether the help key and the colonization-overlay key are active, using keyboard
 * and gamepad events, and answers that through two boolean queries. Handle first looks up the user
 * settings in the world. When AltToggle is off, the state follows key down and key up, so the key
 * must be held. When AltToggle is on, each key down flips the state. Every change calls
 * TriggerChange so that watchers of this model can react without repeating the key-matching logic.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Slipways.General.Keybindings;
using Slipways.General.UserConfiguration;

namespace Slipways.General.UI;

/// <summary>
/// Exposes common parts of the .controls file in a way that can be watched without duplicating logic.
/// </summary>
[Transient]
public class CommonControls : Model, IGlobalKeyHandler, IUIAware
{
    public Setting<TwoSlotKeyBinding>[] TrackedBindings =
    {
        SettingKinds.KeyHelp,
        SettingKinds.KeyColonizationOverlay
    };
    /// <summary>
    /// A binding missing from the dictionary reads as not pressed, because both queries and the
    /// toggle path use GetOr with false as the default.
    /// </summary>
    private Dictionary<Setting, bool> _pressed = new();

    public bool PreviewKeyPressed()
    {
        return _pressed.GetOr(SettingKinds.KeyHelp, false);
    }

    public bool ColonizationOverlayKeyPressed()
    {
        return _pressed.GetOr(SettingKinds.KeyColonizationOverlay, false);
    }

    public UIResult Handle(UIEvent evt)
    {
        var userSettings = World.Any<UserSettings>();
        // Without user settings no binding can be matched, so the event is passed on unchanged.
        if (userSettings == null)
        {
            return UIResult.Ignored;
        }

        if (!SettingKinds.AltToggle.Grab(World))
        {
            return NormalRules(evt, userSettings);
        }
        else
        {
            return ToggleRules(evt, userSettings);
        }
    }

    private UIResult NormalRules(UIEvent evt, UserSettings settings)
    {
        if (evt is not UIKeyEvent k) return UIResult.Ignored;

        // Key down sets the state to true and key up sets it to false; any other key event, such
        // as a repeat, is ignored.
        bool bind;
        if (evt is UIEKeyDown) bind = true;
        else if (evt is UIEKeyUp) bind = false;
        else return UIResult.Ignored;

        // Only the first tracked binding that matches the event is updated before returning
        // Handled, so two bindings sharing a key never change together.
        foreach (var check in TrackedBindings)
        {
            if (settings.Get(check).MatchesEvent(k))
            { 
                _pressed[check] = bind;
                TriggerChange();
                return UIResult.Handled;
            }
        }
        
        return UIResult.Ignored;
    }
    
    private UIResult ToggleRules(UIEvent evt, UserSettings settings)
    {
        if (evt is UIEKeyDown k)
        {
            foreach (var check in TrackedBindings)
            {
                if (settings.Get(check).MatchesEvent(k))
                { 
                    // Key up is never considered here. The first down on an unset binding reads
                    // false and stores true; the next down stores false again.
                    _pressed[check] = !_pressed.GetOr(check, false);
                    TriggerChange();
                    return UIResult.Handled;
                }
            }
        }

        return UIResult.Ignored;
    }

    public UIResult HandleGamepad(UIPadButtonEvent evt)
    {
        var userSettings = World.Any<UserSettings>();
        
        // Only pad button number 4 is handled, and only its down and up events.
        if (evt.Button != 4) return UIResult.Ignored;
        if (evt is not UIEPadButtonDown && evt is not UIEPadButtonUp) return UIResult.Ignored;
        
        bool press = evt is UIEPadButtonDown;
        // The gamepad bypasses the configured bindings and sets every tracked binding at once: all
        // become true on down and all become false on up.
        foreach (var check in TrackedBindings)
        {
            _pressed[check] = press;
        }

        TriggerChange();
        return UIResult.Handled;
    }
}
