using System;
using Meve.Worlds.UI.Events;
using Newtonsoft.Json;
using UnityEngine;

namespace Slipways.General.Keybindings {
    /// <summary>
    /// A data class that stores *two* key codes (hence both <see cref="KeyCode"/>,
    /// but in this case an additional <c>null</c> to signify an unset binding).
    /// </summary>
    [Serializable]
    public class TwoSlotKeyBinding {
        /// <summary>
        /// The first key that can be used.
        /// </summary>
        [JsonProperty]
        public KeyCode? Key1 { get; private set; }
        
        /// <summary>
        /// The second key that can be used.
        /// </summary>
        [JsonProperty]
        public KeyCode? Key2 { get; private set; }

        /// <summary>
        /// Returns the keycode that should primarily be displayed as a hotkey (i.e.,
        /// the first key that is bound).
        /// </summary>
        [JsonIgnore]
        public KeyCode? PrimaryKey => Key1 ?? Key2; 

        /// <summary>
        /// Creates an instance for deserialization.
        /// </summary>
        private TwoSlotKeyBinding() {
        }
        
        /// <summary>
        /// Creates an instance with the specified keys.
        /// </summary>
        public TwoSlotKeyBinding(KeyCode? key1, KeyCode? key2 = null) {
            Key1 = key1;
            Key2 = key2;
        }

        /// <summary>
        /// Returns the key for a specified slot index (0 = first, 1 = second).
        /// </summary>
        public KeyCode? GetKey(int slot) => slot switch {
            0 => Key1,
            1 => Key2,
            _ => throw new ArgumentException($"No slot numbered {slot}"),
        };

        /// <summary>
        /// Returns true if a given <see cref="UIKeyEvent"/> matches this key binding.
        /// </summary>
        public bool MatchesEvent(UIKeyEvent evt)
            => evt.Key == Key1 || evt.Key == Key2;

        /// <summary>
        /// Returns a copy and leaves this instance unchanged. A slot other than 0 or 1 yields an
        /// unchanged copy rather than throwing, unlike GetKey.
        /// </summary>
        public TwoSlotKeyBinding WithBindingChanged(int slot, KeyCode? newKey) {
            var tc = new TwoSlotKeyBinding(Key1, Key2);
            if (slot == 0) {
                tc.Key1 = newKey;
            }
            if (slot == 1) {
                tc.Key2 = newKey;
            }
            return tc;
        }
    }
}
