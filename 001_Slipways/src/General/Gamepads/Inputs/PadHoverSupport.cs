using System;
using Meve.Worlds.UI.Events;

namespace Slipways.General.Gamepads.Inputs {
    /// <summary>
    /// Supports the "UIE_POINT_TO" gamepad event, usually allowing tooltip displays.
    /// While the same functionality is possible with any other PadInput, this one is
    /// more light-weight, i.e. it can only listen to the UIEPointTo event.
    /// 
    /// Default handling sets the responder for the view, if it is implemented
    /// as IUIAware.
    /// </summary>
    public class PadHoverSupport : PadInput, IPadInput<UIEPointTo> {
        public Func<UIEPointTo, Meve.Worlds.UI.UIResult> Callback { get; set; }
        
        public override bool Matches(UIEvent padEvent) =>
            padEvent is UIEPointTo;
        public override Meve.Worlds.UI.UIResult Handle(UIEvent padEvent) =>
            (Callback ?? DefaultHandling).Invoke((UIEPointTo)padEvent);

        public override string? Icon => null;
        
        private Meve.Worlds.UI.UIResult DefaultHandling(UIEPointTo evt) {
            // Needs a bound owner; the responder is overridden only when the owner's owner is
            // IUIAware.
            if (Owner!.Owner is Meve.Worlds.UI.IUIAware aware)
                evt.OverrideResponder = aware;
            return Meve.Worlds.UI.UIResult.Handled;
        }
    }
}
