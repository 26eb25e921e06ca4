/*
 * Defines the set of mouse cursors, each naming a texture under the Resources "Cursors/" folder
 * and a hotspot. Also defines an event raised when an element's hover cursor changes.
 */
using Meve.Enums;
using Meve.Worlds.Events;
using UnityEngine;

namespace Slipways.General.Cursors {
    public class MouseCursor : RichEnum {
        private const string ResourceRoot = "Cursors/";

        /// <summary>
        /// Hotspots are given in pixels of a 64-pixel-wide texture. Use rescales them to the loaded
        /// texture's actual width.
        /// </summary>
        public static readonly MouseCursor DefaultArrow = new MouseCursor("DefaultArrow", "Cursor_Arrow", new Vector2(2, 2));
        public static readonly MouseCursor PointyHand = new MouseCursor("PointyHand", "Cursor_Hand", new Vector2(10, 5));
        public static readonly MouseCursor WinchHand = new MouseCursor("WinchHand", "Cursor_Winch", new Vector2(21, 57));
        public static readonly MouseCursor Crosshair = new MouseCursor("Crosshair", "Cursor_Crosshair", new Vector2(29, 29));
        public static readonly MouseCursor Hidden = new MouseCursor("Hidden", "Cursor_Hidden", new Vector2(0, 0));

        public static class Events {
            public static readonly Event<ICursorOnHover> CursorChanged = new Event<ICursorOnHover>("CursorChanged");
        }


        public string ResourceName { get; }
        public Vector2 HotSpot { get; }
        private Texture2D _cachedTexture;

        private MouseCursor(string enumName, string resourceName, Vector2 hotSpot) : base(enumName) {
            ResourceName = resourceName;
            HotSpot = hotSpot;
        }

        public void Use() {
            // The texture is loaded on first use and then cached on this enum value.
            if (_cachedTexture == null) {
                _cachedTexture = Resources.Load<Texture2D>(ResourceRoot + ResourceName);
            }
            // For example, a 32-pixel-wide texture turns PointyHand's (10,5) hotspot into (5,2.5).
            var at = (_cachedTexture.width/64f)*HotSpot;
            Cursor.SetCursor(_cachedTexture, at, CursorMode.Auto);
        }
    }
}
