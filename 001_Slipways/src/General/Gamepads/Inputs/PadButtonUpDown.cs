/*
 * Gamepad input matching any UIPadButtonEvent on its listed buttons, not only button-down events,
 * and passing it to Callback. The icon comes from the first listed button, so Numbers must not be
 * empty.
 */
using System;
using System.Linq;
using Meve.Worlds.UI.Events;

namespace Slipways.General.Gamepads.Inputs {
    public class PadButtonUpDown : PadInput, IPadInput<UIPadButtonEvent> {
        public int[] Numbers { get; }
        public Func<UIPadButtonEvent, Meve.Worlds.UI.UIResult> Callback { get; set; }
        
        public PadButtonUpDown(int[] numbers) {
            Numbers = numbers;
        }
        
        public override bool Matches(UIEvent padEvent) {
            return padEvent is UIPadButtonEvent evt && Numbers.Contains(evt.Button);
        }

        public override Meve.Worlds.UI.UIResult Handle(UIEvent padEvent) {
            return Callback((UIPadButtonEvent)padEvent);
        }
        
        public override string Icon => PadBtn.Icon(Numbers[0]);
    }
}
