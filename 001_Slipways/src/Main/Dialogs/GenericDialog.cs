/*
 * A modal dialog model built from a script dictionary. On initialization it spawns a
 * VGenericDialog view, raises the UI-dismissed event and clears message banners. The view reports
 * a clicked button id, or null on dismissal, through CompleteInteraction. That method runs the
 * definition's optional WhenClosed callback once and then discards the model. While the dialog is
 * alive, it asks the game state to disable all actions, block saving and limit tooltips to its
 * window.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Dialogs.Views;
using Slipways.Main.Empires.Messages;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Scripts;

namespace Slipways.Main.Dialogs
{
    /// <summary>
    /// Vanilla rebinding of a generic dialog, as defined in python.
    /// </summary>
    public class GenericDialog : Model, IStateSource
    {
        public GenericDialogDefinition Definition { get; set; }

        private IModalDialogView View { get; set; }

        public GenericDialog(GenericDialogDefinition definition)
        {
            Definition = definition;
        }

        protected override void OnInitialize()
        {
            var viewSystem = Services.Get<Meve.Worlds.Views.ViewSystem>();
            View = viewSystem.SpawnView<VGenericDialog>(this);
            Trigger(GameState.Events.UIDismissed, this);
            World.Only<Messaging>().DismissAllBanners();
        }

        public void CompleteInteraction(string selectedButton)
        {
            if (WasDiscarded)
            {
                return; // Don't do it twice!
            }

            // The argument is null when VGenericDialog closes the dialog by dismissal rather than
            // by a button.
            Definition.WhenClosed?.Invoke(selectedButton);
            Discard();
        }

        public GameStateOverrides DesiredGameState()
        {
            // Before OnInitialize has spawned the view, View is null, so LimitTooltips receives
            // null.
            return GameStateOverrides
                .Make(20)
                .DisableAllActions()
                .BlockSaving()
                .LimitTooltips(View?.Window.gameObject);
        }

        /// <summary>
        /// Everything to define an rebound generic (vanilla style) dialog.
        /// </summary>
        public class GenericDialogDefinition
        {
            public string Header { get; set; }

            public float Width { get; set; } = 640;

            public List<IDictionary<object, object>> Contents { get; set; } = new();

            public List<IDictionary<object, object>> Buttons { get; set; } = new();

            public bool Dismissible { get; set; }

            public Action<string> WhenClosed { get; set; }

            public static GenericDialogDefinition From(IDictionary<object, object> dict)
            {
                // The defaults above, a width of 640 and empty lists, stay wherever
                // FillFieldsFromPythonDict sets nothing.
                return new GenericDialogDefinition().FillFieldsFromPythonDict(dict);
            }
        }
    }
}
