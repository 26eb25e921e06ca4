/*
 * Gamepad input matching every UIEPadNavigate event whatever its source and forwarding it to
 * Callback, which must be set first. Its hint icon is the stick icon for number 4.
 */
using System;
using Meve.Worlds.UI.Events;

namespace Slipways.General.Gamepads.Inputs {
    public class PadNavigation : PadInput, IPadInput<UIEPadNavigate> {
        public Func<UIEPadNavigate, Meve.Worlds.UI.UIResult> Callback { get; set; }
        
        public override bool Matches(UIEvent padEvent) {
            return padEvent is UIEPadNavigate;
        }

        public override Meve.Worlds.UI.UIResult Handle(UIEvent padEvent) {
            return Callback((UIEPadNavigate)padEvent);
        }
        
        public override string Icon => Slipways.General.Gamepads.Stick.Icon(4);
    }
}
