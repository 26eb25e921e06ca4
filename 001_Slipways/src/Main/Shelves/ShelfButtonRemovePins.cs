/*
 * Shelf button that calls CloseAllPopups on the node popups. It is only available while at least
 * one popup is pinned.
 */
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Events;
using Slipways.Main.Things.Nodes.Views;

namespace Slipways.Main.Shelves;

[Transient]
public class ShelfButtonRemovePins : ShelfButton
{
    /// <summary>
    /// The popups model is cached here so IsAvailable can query it on each shelf refresh.
    /// </summary>
    protected override void OnInitialize()
    {
        _popups = World.Only<UIMNodePopups>();
    }

    public override string ButtonID => "remove_pins";
    public override string Icon => "icon_pin_remove";

    public override bool IsAvailable => _popups.PinnedPopups().Any();
    public override bool IsEnabled => true;
    
    public override void Reaction(UIEMouseDown evt)
    {
        _popups.CloseAllPopups();
    }

    private UIMNodePopups _popups;
}
