/*
 * Defines the fixed set of UI canvas layers. Each layer has a priority and a flag for whether it
 * belongs under the postprocessed canvas instead of the main one.
 */
using Meve.Enums;

namespace Slipways.General.Canvases {
    public class CanvasLayer : RichEnum {
        public static readonly CanvasLayer CameraBlending = new CanvasLayer("CameraBlending", 10);
        public static readonly CanvasLayer Labels = new CanvasLayer("Labels", 11);
        public static readonly CanvasLayer Dialogs = new CanvasLayer("Dialogs", 12);
        public static readonly CanvasLayer HUD = new CanvasLayer("HUD", 13);
        public static readonly CanvasLayer Messages = new CanvasLayer("Messages", 14);
        /// <summary>
        /// Only this layer is flagged as postprocessed. CanvasService skips creating it when no
        /// postprocessed canvas is assigned.
        /// </summary>
        public static readonly CanvasLayer Postprocessed = new CanvasLayer("Postprocessed", 15, true);

        public int Priority { get; }
        public bool GoesToPostprocessedCanvas { get; }

        private CanvasLayer(string enumName, int priority, bool postprocessed = false) : base(enumName) {
            Priority = priority;
            GoesToPostprocessedCanvas = postprocessed;
        }
    }
}
