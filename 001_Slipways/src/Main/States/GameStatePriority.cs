namespace Slipways.Main.States
{
    /// <summary>
    /// Priorities passed to GameStateOverrides.Make, in the same scale as the plain numbers used
    /// elsewhere (popups and zooms 10, tutorial box 20, ingame menu 30, paged UI 50, locks 100).
    /// Sources are stacked by priority; UI handlers of the highest one are asked first.
    /// </summary>
    public static class GameStatePriority
    {
        /// <summary>A passing visual effect that only has to keep the game from saving.</summary>
        public const int Decoration = 1;
        /// <summary>Acting on the map itself: planned operations.</summary>
        public const int WorldMode = 5;
        /// <summary>A trade route being dragged out.</summary>
        public const int WinchingTradeRoute = 5;
        /// <summary>Consequences of a command being animated.</summary>
        public const int AnimationMode = 6;
        /// <summary>A camera sequence that the player watches.</summary>
        public const int CinemaMode = 7;
        /// <summary>A GUI-driven action waiting for its moment.</summary>
        public const int GuiMode = 10;
        /// <summary>A zoomed-in view with its own top-level window.</summary>
        public const int ZoomedWithToplevelView = 10;
        /// <summary>The countdown to the game's end.</summary>
        public const int GameEndWait = 15;
        /// <summary>A window that holds the game until it is dismissed.</summary>
        public const int Paused = 25;
        /// <summary>The game end screens.</summary>
        public const int GameEnd = 25;
    }
}
