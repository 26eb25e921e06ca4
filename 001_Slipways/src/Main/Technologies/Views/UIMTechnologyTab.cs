/*
 * Holds the technology tab's state, which is the TechSystem and the selected KnownTech, and turns
 * the selection into an invent command issued through the CommandIssuer.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;

namespace Slipways.Main.Technologies.Views
{
    [Transient]
    [SpawnsView(typeof(VTechTab))]
    public class UIMTechnologyTab : Model
    {
        public TechSystem Tech { get; private set; }
        public KnownTech SelectedTech { get; private set; }
        
        protected override void OnInitialize()
        {
            Tech = World.Only<TechSystem>();
            // The model is discarded whenever any KnownTech raises AfterChanged.
            World.EventSystem.ListenTo<Model>(
                EventSelector.ThingsOfType<KnownTech>(), Events.AfterChanged, this, Discard
                );
        }

        public void SelectTech(KnownTech tech)
        {
            SelectedTech = tech;
            // TriggerChange signals a change to this model's listeners after the selection is
            // stored.
            TriggerChange();
        }

        public void InventSelected()
        {
            // SelectedTech is passed exactly as it is, null included; no check is made here before
            // issuing.
            var command = new Commands.Explicit.InventTech(World, SelectedTech);
            World.Only<CommandIssuer>().Issue(command);
        }
    }
}
