/*
 * Picks the mouse cursor whenever the hover, the game state or a hovered element's cursor changes.
 * The state supplies a default cursor and an input method, and a hovered ICursorOnHover may
 * override that cursor if the state allows. The hidden cursor wins whenever the input method shows
 * no mouse cursor.
 */
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.InputMethods;
using Slipways.Main.States;

namespace Slipways.General.Cursors {
    [Transient]
    public class UIMouseCursors : Element<UISystem> {
        private Latch<MouseCursor> _currentCursor = null;
        private Hovering _hovering;
        private CursorState _cursorState;
        private InputMethod _activeInputMethod;

        protected override void OnInitialize() {
            _hovering = World.Only<Hovering>();
            _hovering.ListenTo(Model.Events.AfterChanged, ResolveCursor, this);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<StateStack>(), GameState.Events.GlobalStateChanged, this, StateChanged);
            World.EventSystem.ListenTo(EventSelector.AllThings(), MouseCursor.Events.CursorChanged, this, CursorChanged);
        }

        private void StateChanged(GameState state) {
            _cursorState = state.CursorState;
            _activeInputMethod = state.InputMethod;
            ResolveCursor();
        }

        private void CursorChanged(ICursorOnHover icoh) {
            // Cursor changes on elements that are not currently hovered are ignored.
            if (_hovering.Hovered == icoh) {
                ResolveCursor();
            }
        }

        private void ResolveCursor() {
            // Expects a state change to have already set _cursorState and _activeInputMethod.
            var cursor = _cursorState.Cursor;
            if (_cursorState.ObeyHover) {
                if (_hovering.Hovered is ICursorOnHover coh) {
                    cursor = coh.Cursor;
                }
            }
            if (!_activeInputMethod.IsMouseCursorVisible) {
                cursor = MouseCursor.Hidden;
            }
            // Use is called only when the chosen cursor differs from the last one applied.
            if (_currentCursor.WasNot(cursor)) {
                cursor.Use();
            }
        }
    }
}
