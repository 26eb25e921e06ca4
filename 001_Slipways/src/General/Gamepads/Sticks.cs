/*
 * Gamepad helpers: a headless debug view that prints raw axis values on screen, and integer codes
 * for sticks and buttons with the icon names the UI shows for them. Stick icons come from a fixed
 * lookup table keyed by the Stick constants, while button icons are built directly from the button
 * number.
 */
namespace Slipways.General.Gamepads
{
    using System.Collections.Generic;
    using Meve.Extensions;
    using Meve.Worlds.Attributes;
    using Meve.Worlds.Views;
    using UnityEngine;
    
    /// <summary>
    /// Has no prefab. It only draws raw input readings through immediate-mode GUI calls each GUI
    /// pass.
    /// </summary>
    [NoPrefab]
    public class HVDebugAxes : HeadlessView
    {
        void OnGUI()
        {
            GUILayout.BeginVertical();
            // Reads the axes named Axis3 through Axis10, eight in all, and shows each raw value as
            // a label such as "Axis3 => 0".
            for (int i = 3; i <= 10; i++)
            {
                string axis = $"Axis{i}";
                GUILayout.Label($"{axis} => {Input.GetAxisRaw(axis)}");
            }
        }
    }
    
    public static class Stick
    {
        public const int Left = 0;
        public const int Right = 1;
        public const int DPad = 4;

        /// <summary>
        /// Only Left, Right and DPad have icons, so stick codes 2 and 3 have no entry here.
        /// </summary>
        public static readonly Dictionary<int, string> Icons = new Dictionary<int, string>
                                                                  {
                                                                      { Left, "pad_stick_l" },
                                                                      { Right, "pad_stick_r" },
                                                                      { DPad, "pad_dpad_all" },
                                                                  };
        
        public static string Icon(int stick)
        {
            // A code with no entry gets whatever GetOrDefault yields for a missing key, rather
            // than a KeyNotFoundException.
            return Icons.GetOrDefault(stick);
        }
    }
    
    public static class PadBtn
    {
        public const int Accept = 0;
        /// <summary>
        /// Cancel and Back share the value 1, so they name the same physical button and the same
        /// icon.
        /// </summary>
        public const int Cancel = 1, Back = 1;
        public const int Secondary = 2;
        public const int Tertiary = 3;
        public const int LeftShoulder = 4;
        public const int RightShoulder = 5;
        public const int Select = 6;
        public const int Start = 7;
        public const int LeftStickPress = 8;
        public const int RightStickPress = 9;

        public static string Icon(int button)
        {
            // The button number is appended unchecked, so Accept gives "pad_btn0" and
            // RightStickPress gives "pad_btn9".
            return $"pad_btn{button}";
        }
    }
}
