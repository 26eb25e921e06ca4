/*
 * Gamepad input for stick events whose stick number is in its list, forwarded to Callback, which
 * must be set before handling. The hint icon uses the first listed stick, so the list must not be
 * empty.
 */
using System;
using System.Linq;
using Meve.Worlds.UI.Events;

namespace Slipways.General.Gamepads.Inputs {
    public class PadStick : PadInput, IPadInput<UIEPadStick> {
        public int[] StickNumbers { get; }
        public Func<UIEPadStick, Meve.Worlds.UI.UIResult> Callback { get; set; }
        
        public PadStick(int[] numbers) {
            StickNumbers = numbers;
        }
        
        public override bool Matches(UIEvent padEvent) {
            return padEvent is UIEPadStick evt && StickNumbers.Contains(evt.Stick);
        }

        public override Meve.Worlds.UI.UIResult Handle(UIEvent padEvent) {
            return Callback((UIEPadStick)padEvent);
        }
        
        public override string Icon => Slipways.General.Gamepads.Stick.Icon(StickNumbers[0]);
    }
}
