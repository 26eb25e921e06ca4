using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Views;
using Slipways.Main.States;
using Slipways.General.Gamepads.Hints.Views;
using Slipways.General.InputMethods;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.General.Gamepads.Hints {
    [Transient]
    [SpawnsView(typeof(VInputHintsForUI))]
    [SpawnsView(typeof(VInputHintsTopLevel))]
    public class GamepadInputHints : Element<PadStack> {
        /// <summary>
        /// Rebuilt from the pad stack whenever a refresh is requested or the input method switches.
        /// </summary>
        public IReadOnlyList<InputHint> ActiveHints => _hints;
        
        protected override void OnInitialize() {
            World.EventSystem.ListenTo(
                EventSelector.AllThings(),
                PadStack.Events.RefreshNeeded,
                this,
                UpdateHints
            );
            World.EventSystem.ListenTo(
                EventSelector.AllThings(),
                UIInputMethodSwitching.Events.InputMethodSwitched,
                this,
                UpdateHints
            );
        }
        
        // Slow? Yes, but this could absolutely be handled in a more efficient way.
        private List<InputHint> _hints = new();
        
        private void UpdateHints() {
            // Outside gamepad mode the list stays empty. A change is raised only if hints were
            // showing before, to avoid needless view updates.
            bool hadNone = _hints.Count == 0;
            _hints.Clear();
            if (GameState.Current.InputMethod != InputMethod.Gamepad) {
                // Not using gamepad:
                // if there were hints before, trigger a change.
                // if there were none, no change, so no trigger.
                if (!hadNone) TriggerChange();
                return;
            }
            _hints.AddRange(ParentModel!.GetActiveInputHints());
            TriggerChange();
        }
    }
}
