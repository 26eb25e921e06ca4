/*
 * Model that owns the shelf buttons. Once fully initialized, it adds the probe, view and
 * pin-removal buttons in that order. It then re-raises each button's change event as its own, so
 * VShelf refreshes when any button changes.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.Main.Shelves;

[Transient]
[SpawnsView(typeof(VShelf))]
public class UIMShelf : Model
{
    public IEnumerable<ShelfButton> Buttons => Elements<ShelfButton>();
    
    protected override void OnFullyInitialized()
    {
        AddElement(new ShelfButtonSendProbe());
        AddElement(new ShelfButtonChangeView());
        AddElement(new ShelfButtonRemovePins());

        foreach (var button in Buttons)
            button.ListenTo(Events.AfterChanged, TriggerChange, this);

        TriggerChange();
    }
}
