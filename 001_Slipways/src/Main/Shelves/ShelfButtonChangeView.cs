/*
 * Shelf button that opens a popup above itself listing the available view modes and switches to
 * the picked one; a secondary click goes straight back to the standard view. Its icon follows the
 * active mode and falls back to the eye icon when no ViewModes exists. After each switch it
 * triggers a change, which UIMShelf relays so the shelf refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.Main.Shelves.Views;
using Slipways.Main.Things.Nodes.Lenses;
using UnityEngine;

namespace Slipways.Main.Shelves;

[Transient]
public class ShelfButtonChangeView : ShelfButton
{
    public override string ButtonID => "lenses";
    public override string Icon => World.Any<ViewModes>()?.ActiveMode.Icon ?? "icon_eye";

    public override bool IsAvailable => true;
    public override bool IsEnabled => true;
    public override bool HasSecondaryAction => true;
    
    /// <summary>
    /// The eye icon is drawn at 36 rather than 50, the same sizing the popup entries use below.
    /// </summary>
    public override float IconSize => Icon == "icon_eye" ? 36 : 50;

    public override void Reaction(UIEMouseDown evt)
    {
        var view = (VShelfButton) MainView;
        HVShelfPopup.Spawn(Services.Get<ViewSystem>(), new()
        {
            Source = view.mainTransform,
            SourceAnchor = new(0.5f, 1f),
            Buttons = GenerateButtons().ToList(),
            Positioning = new() { Pivot = new Vector2(0.5f, 0f), Offset = Vector2.down * 3 }
        });
    }
    
    private IEnumerable<HVShelfPopup.PopupButton> GenerateButtons()
    {
        var vms = World.Only<ViewModes>();
        // Modes are listed in reverse order of AvailableViews. Each callback captures its own
        // viewMode and the shared vms instance.
        foreach (var viewMode in vms.AvailableViews.AsEnumerable().Reverse())
            yield return new()
            {
                Icon = viewMode.Icon,
                IconSize = viewMode.Icon == "icon_eye" ? 36 : 50,
                Callback = () =>
                {
                    vms.SwitchTo(viewMode);
                    TriggerChange();
                },
                Tooltip = viewMode.TooltipText
            };
    }

    public override void SecondaryReaction(UIEMouseDown evt)
    {
        World.Only<ViewModes>().SwitchTo(ViewMode.StandardView);
        TriggerChange();
    }
}
