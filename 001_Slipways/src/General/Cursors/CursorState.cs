/*
 * Pairs a state's default mouse cursor with whether a hovered element may override it.
 */
namespace Slipways.General.Cursors {
    public class CursorState {
        public MouseCursor Cursor { get; }
        public bool ObeyHover { get; }

        public CursorState(MouseCursor cursor, bool obeyHover = true) {
            Cursor = cursor;
            ObeyHover = obeyHover;
        }
    }
}
