/*
 * Spawns a VImportantMessage view for each message that is important when it finishes
 * initializing. Only that moment counts, so content that becomes important on a later reload
 * spawns no view here.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Meve.Worlds.UI.Extensions.Hovers;
using UnityEngine.EventSystems;
using UnityEngine;
using Slipways.General.UI.Tooltips;
using static Slipways.General.G;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Views;
using Slipways.Main.Empires.Races;
using Slipways.General.Audio;
using Slipways.General.UI.Comboboxes;

namespace Slipways.Main.Empires.Messages.Views
{
    [NoPrefab]
    public class HVImportantMessages : HeadlessView
    {
        protected override void OnMount()
        {
            World.EventSystem.ListenTo<Model>(
                EventSelector.ThingsOfType<Message>(),
                Model.Events.AfterFullyInitialized,
                this,
                WhenMessageAppears);
        }

        private void WhenMessageAppears(Model model)
        {
            Message message = (Message)model;
            // Reads Content directly, relying on Message having built it during creation.
            if (message.Content.Important)
            {
                ViewSystem.SpawnView<VImportantMessage>(message);
            }
        }
    }
}
