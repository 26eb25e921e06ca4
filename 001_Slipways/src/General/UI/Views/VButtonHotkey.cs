/*
 * Gives a button a hotkey: it receives global key events, checks them against a user-configurable
 * two-slot binding and simulates a click on the button when one matches. It is discarded after the
 * button view is.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Keybindings;
using Slipways.General.UserConfiguration;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.General.UI.Views
{
    [NoPrefab]
    public class VButtonHotkey : View<IModel>, IGlobalKeyHandler
    {
        IButtonView _button;
        
        Setting<TwoSlotKeyBinding> _binding;
        
        public void Setup(Setting<TwoSlotKeyBinding> binding, IButtonView button)
        {
            _button = button;
            _binding = binding;
            ((IEventSource)_button).ListenTo(View.Events.AfterViewDiscarded, () => Discard(), owner: this);
        }
        
        public UIResult Handle(UIEvent evt)
        {
            // The binding is read from user settings on every event, so a changed key takes effect
            // without rebuilding this view.
            var binding = World.Only<UserSettings>().Get(_binding);
            if (evt is UIEKeyDown download &&
                binding.MatchesEvent(download))
            {
                // With the hotkey layer disabled, a matching key does not click the button.
                if (!GameState.Current.LayerEnabled(InteractionLayer.Hotkeys))
                    return UIResult.NotHandledPreventFurther;
                _button.SimulateClick();
                return UIResult.Handled;
            }
            
            return UIResult.Ignored;
        }
    }
}
