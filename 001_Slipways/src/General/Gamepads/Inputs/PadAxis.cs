/*
 * Gamepad input bound to one or more axis numbers. It matches axis events whose axis is in its
 * list and passes them to Callback, which must be set before an event is handled.
 */
using System;
using System.Linq;
using Meve.Worlds.UI.Events;

namespace Slipways.General.Gamepads.Inputs {
    public class PadAxis : PadInput, IPadInput<UIEPadAxis> {
        public int[] AxisNumbers { get; }
        public Func<UIEPadAxis, Meve.Worlds.UI.UIResult> Callback { get; set; }
        
        public PadAxis(int[] numbers) {
            AxisNumbers = numbers;
        }
        
        public override bool Matches(UIEvent padEvent) {
            return padEvent is UIEPadAxis evt && AxisNumbers.Contains(evt.Axis);
        }

        public override Meve.Worlds.UI.UIResult Handle(UIEvent padEvent) {
            return Callback((UIEPadAxis)padEvent);
        }
        
        /// <summary>
        /// AxisNumbers must hold at least one entry, because the icon is taken from index 0.
        /// </summary>
        public override string Icon => Slipways.General.Gamepads.Stick.Icon(AxisNumbers[0]);
    }
}
