/*
 * A transient modal dialog model driven by a DialogDefinition. It spawns the view type the
 * definition names and keeps the player's current selection. It forwards selection changes and the
 * final button id to the definition's callbacks. The view calls SetSelectionState as choices
 * toggle, and calls CompleteInteraction once a button or a dismissal ends the dialog, after which
 * the model is discarded. SpokenLine pairs a race with a line of text for the conversation panel.
 */
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.Main.Dialogs.Views;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Empires.Races;
using Slipways.Main.Scripts;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.Main.Dialogs
{
    [Transient]
    public class ModalDialog : Model, IStateSource
    {
        public DialogDefinition Dialog { get; set; }

        public object SelectionState { get; set; }

        private IModalDialogView View { get; set; }

        public ModalDialog(DialogDefinition dialog)
        {
            Dialog = dialog;
        }

        protected override void OnInitialize()
        {
            var viewSystem = Services.Get<Meve.Worlds.Views.ViewSystem>();
            // The cast needs the definition's ViewType to implement IModalDialogView, as
            // VMultiChoiceDialog does.
            View = (IModalDialogView)viewSystem.SpawnView(this, Dialog.ViewType);
            Trigger(GameState.Events.UIDismissed, this);
            World.Only<Messaging>().DismissAllBanners();
        }

        public void SetSelectionState(object state)
        {
            SelectionState = state;
            // TriggerChange only follows the callback, which receives the definition.
            // VMultiChoiceDialog listens for that change and rebuilds its buttons from the
            // definition.
            if (Dialog.WhenSelectionChanges is not null)
            {
                Dialog.WhenSelectionChanges(state, Dialog);
                TriggerChange();
            }
        }

        public void CompleteInteraction(string buttonID)
        {
            if (WasDiscarded)
            {
                return; // Don't do it twice!
            }

            // WhenDone is invoked with no null check, so the definition must set it. It receives
            // the button id and the current selection object.
            Dialog.WhenDone(buttonID, SelectionState);
            Discard();
        }

        public GameStateOverrides DesiredGameState()
        {
            return GameStateOverrides
                .Make(20)
                .DisableAllActions()
                .Enable(InteractionLayer.Dialogs)
                .Tuck(HUDPart.Messages, HUDPart.Tabs)
                .BlockSaving()
                .LimitTooltips(View?.Window.gameObject);
        }
    }

    public class SpokenLine
    {
        public Race Race { get; }

        public string Contents { get; }

        public SpokenLine(Race race, string contents)
        {
            Race = race;
            Contents = contents;
        }

        public SpokenLine(Race race, LocalizedString contents)
        {
            Race = race;
            Contents = contents.ToString();
        }
    }
}
