/*
 * Gamepad input for button-down events on any of its listed buttons. Matching events go to
 * Callback, which must be set. The hint icon comes from the first listed button, so the list must
 * not be empty.
 */
using System;
using System.Linq;
using Meve.Worlds.UI.Events;

namespace Slipways.General.Gamepads.Inputs {
    public class PadButton : PadInput, IPadInput<UIEPadButtonDown> {
        public int[] Numbers { get; }
        public Func<UIEPadButtonDown, Meve.Worlds.UI.UIResult> Callback { get; set; }
        
        public PadButton(int[] numbers) {
            Numbers = numbers;
        }
        
        public override bool Matches(UIEvent padEvent) {
            return padEvent is UIEPadButtonDown evt && Numbers.Contains(evt.Button);
        }

        public override Meve.Worlds.UI.UIResult Handle(UIEvent padEvent) {
            return Callback((UIEPadButtonDown)padEvent);
        }
        
        public override string Icon => PadBtn.Icon(Numbers[0]);
    }
}
