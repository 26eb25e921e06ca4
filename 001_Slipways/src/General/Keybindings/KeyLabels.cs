using System.Collections.Generic;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.General.UI;
using UnityEngine;

namespace Slipways.General.Keybindings {
    /// <summary>
    /// Provides labels for key codes.
    /// </summary>
    public static class KeyLabels {
        /// <summary>
        /// A dictionary with manually definied enumeration lookups.
        /// </summary>
        private static readonly Dictionary<KeyCode, string> DefinedLabels = new Dictionary<KeyCode, string>
        {
            {KeyCode.Return, "Enter"}
        };
        
        /// <summary>
        /// Returns a human-readable label for a key.
        /// </summary>
        public static string GetDisplayName(KeyCode? keyCode) {
            if (keyCode != null) {
                var kc = keyCode.GetValueOrDefault();
                // Explicit labels win over enum names. "Alpha"/"Joystick" are shortened before
                // spacing, so Alpha1 becomes "1".
                return (DefinedLabels.GetOrDefault(kc) ?? System.Enum.GetName(typeof(KeyCode), kc))
                    .Replace("Alpha", "").Replace("Joystick", "J").ToCapitalizedSpaced();
            }
            // Null means an unbound slot and is shown as a subdued italic "none" label.
            var L = Localization.L("ui.key.none");
            return ("<i>" + L).WithColor(UIColors.TextSubdued);
        }

        /// <summary>
        /// Returns an appropriately formatted "hot key tag", indicating a hot key in [].
        /// </summary>
        public static string HotKeyTag(KeyCode? keyCode) {
            // An unbound key yields no tag at all, not an empty bracket.
            if (keyCode == null) return "";
            return TextStyle.Comment.Apply(" [" + GetDisplayName(keyCode) + "]");
        }
    }
}
