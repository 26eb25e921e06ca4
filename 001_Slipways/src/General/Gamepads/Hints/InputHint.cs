/*
 * Holds what one hint shows: a label, a location and an icon. When no icon is given, the icon
 * comes from the bound input, so a hint with a null icon must be bound with Bind before Icon is
 * read.
 */
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;

namespace Slipways.General.Gamepads.Hints {
    public class InputHint {
        private readonly string? _icon;
        
        public PadInput? Owner { get; private set; }
        public string Icon => _icon ?? Owner!.Icon!;
        public LocalizedString Label { get; }
        public HintLocation Location { get; }
        
        public InputHint(string? icon, LocalizedString label, HintLocation location) {
            _icon = icon;
            Label = label;
            Location = location;
        }
        
        public void Bind(PadInput input) =>
            Owner = input;
    }
}
