/*
 * Turns raw Unity input polling into synthetic key events injected into the bridge's target each
 * frame. Update first reports modifier key transitions, then mouse buttons 1 through 6, then
 * buttons 0 to 18 of up to four joysticks, each as a KeyDown or KeyUp event whose key code names
 * the button. The modifier scan keeps its own pressed state per key across frames, while mouse and
 * joystick buttons rely on Unity's per-frame down and up flags.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using MouseButton = UnityEngine.KeyCode;
using JoyButton = UnityEngine.KeyCode;
using SysMath = System.Math;
using Input = UnityEngine.Input;

namespace Slipways.General.UI
{
    // Mouse buttons don't appear as mouse buttons in the event system. This is our workaround.
    [NoPrefab]
    public class VJoyMouseEventBridge : View<UIJoyMouseEventBridge>
    {
        // 19 buttons scanned for each controller, 4 possible controllers
        private int _joysticksPresent = -1;
        /// <summary>
        /// Last seen pressed state per modifier key; it is filled with false on the first scan, so
        /// a modifier already held then produces a KeyDown on that first frame.
        /// </summary>
        private Dictionary<KeyCode, bool> _modifierKeyState = new Dictionary<MouseButton, bool>();

        /// <summary>
        /// First button code of each controller; a controller's buttons are reached by adding 0 to
        /// 18 to its entry, and the controller count is capped at 4 to match this array's length.
        /// </summary>
        private static JoyButton[] JoyStarts =
        {
            KeyCode.Joystick1Button0, KeyCode.Joystick2Button0, KeyCode.Joystick3Button0, KeyCode.Joystick4Button0
        };

        private static readonly MouseButton[] ModifierKeys =
        {
            KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.LeftCommand, KeyCode.LeftControl, 
            KeyCode.RightShift, KeyCode.RightAlt, KeyCode.RightCommand, KeyCode.RightControl
        };
        
        private void Update()
        {
            ScanModifierKeyEvents();

            for (int index = 1; index < 7; ++index)
            {
                if (Input.GetMouseButtonDown(index))
                    Target.InjectSyntheticEvent(MouseKeyEvent(UnityEngine.EventType.KeyDown, index));
                if (Input.GetMouseButtonUp(index))
                    Target.InjectSyntheticEvent(MouseKeyEvent(UnityEngine.EventType.KeyUp, index));
            }

            // Controllers are counted on the first frame and then once every 256 frames: frame 512
            // gives 512 & 255 = 0 and rescans, frame 513 gives 1 and keeps the old count.
            if (_joysticksPresent < 0 || (Time.frameCount & 255) == 0)
                _joysticksPresent = SysMath.Min(Input.GetJoystickNames().Length, 4);
            for (int joystick = 0; joystick < _joysticksPresent; ++joystick)
            {
                var joyStart = JoyStarts[joystick];
                for (int index = 0; index < 19; index++)
                {
                    if (Input.GetKeyDown(joyStart + index))
                        Target.InjectSyntheticEvent(JoyKeyEvent(UnityEngine.EventType.KeyDown, joyStart + index));
                    if (Input.GetKeyUp(joyStart + index))
                        Target.InjectSyntheticEvent(JoyKeyEvent(UnityEngine.EventType.KeyUp, joyStart + index));
                }
            }
        }

        private void ScanModifierKeyEvents()
        {
            if (_modifierKeyState.Count == 0)
                foreach (var mod in ModifierKeys) _modifierKeyState[mod] = false;

            foreach (var mod in ModifierKeys)
            {
                bool pressed = Input.GetKey(mod);
                // Only transitions produce events, so holding a modifier sends one KeyDown and
                // releasing it one KeyUp.
                if (_modifierKeyState[mod] != pressed)
                {
                    _modifierKeyState[mod] = pressed;
                    var evt = ModifierKeyEvent(pressed ? UnityEngine.EventType.KeyDown : UnityEngine.EventType.KeyUp, mod);
                    Target.InjectSyntheticEvent(evt);
                }
            }
        }

        /// <summary>
        /// Mouse index 2 becomes KeyCode.Mouse0 + 2, that is Mouse2; all three builders set no
        /// modifiers and the command name "simulated".
        /// </summary>
        Event MouseKeyEvent(UnityEngine.EventType type, int button) => new Event
        {
            type = type,
            keyCode = KeyCode.Mouse0 + button,
            modifiers = EventModifiers.None,
            commandName = "simulated"
        };
        
        Event JoyKeyEvent(UnityEngine.EventType type, KeyCode key) => new Event
        {
            type = type,
            keyCode = key,
            modifiers = EventModifiers.None,
            commandName = "simulated"
        };
        
        Event ModifierKeyEvent(UnityEngine.EventType type, KeyCode key) => new Event
        {
            type = type,
            keyCode = key,
            modifiers = EventModifiers.None,
            commandName = "simulated"
        };
    }
}
