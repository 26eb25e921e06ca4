/*
 * Shelf button bound to the probe hotkey that toggles probe placement. A press cancels a planned
 * probe if one exists. Otherwise it dismisses UI and starts a drag whose target is a new
 * PlannedProbe placed at the press position. Its tooltip places the hotkey tag at line ends.
 */
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Slipways.General.Keybindings;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Main.States;
using Slipways.Main.Things.Probes;
using UnityEngine;

namespace Slipways.Main.Shelves;

[Transient]
public class ShelfButtonSendProbe : ShelfButton
{
    protected override void OnInitialize()
    {
        
    }

    public override string ButtonID => "probe";
    public override string Icon => "icon_probe";

    public override bool IsAvailable => true;
    public override bool IsEnabled => true;
    public override Setting<TwoSlotKeyBinding> HotKey => SettingKinds.KeyProbe;

    public override void Reaction(UIEMouseDown evt)
    {
        var probe = World.Any<PlannedProbe>();
        if (probe is not null)
        {
            probe.Cancel();
            return;
        }

        // This is only reached when no probe is planned, so one press never both cancels and
        // starts a drag.
        Trigger(GameState.Events.UIDismissed, this);
        World.Only<Dragging>().InitiateDrag(null, evt, true, null, true, () =>
        {
            // The factory projects the press position onto the world plane at z = 0, adds a
            // PlannedProbe there and returns its main view as the dragged object.
            var worldPos = Services.Get<CameraService>().WorldPositionFromScreenAtZ(evt.Position, 0);
            return (IUIAware) World.Add(new PlannedProbe(worldPos)).MainView;
        });
    }

    public override Tooltip GenerateTooltip()
    {
        string baseTooltip = (string) Localization.LS($"ui.button.{ButtonID}.tooltip");
        if (HotKey is not null)
        {
            var whatHotkey = HotKey.Grab(World).PrimaryKey;
            // Replace inserts the tag before every line break, so each line except the last ends
            // with it. Text with no line break gets no tag.
            baseTooltip = baseTooltip.Replace("\n", KeyLabels.HotKeyTag(whatHotkey) + "\n");
        }

        return Tooltip.With(baseTooltip, dir: Tooltip.Direction.Up, style: TextStyle.TooltipLight);
    }
}
