/*
 * Shows the overlay tooltips while the colonization overlay key is held. Changes to the shared
 * controls and to the map cursor's pad selection both re-run one check. That check spawns a
 * headless tooltip view when the key becomes pressed and discards it when the key is released, and
 * other code can ask whether a node currently has such a tooltip.
 */
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Gamepads.Emulation;
using Slipways.Main.Commands;
using Slipways.Main.Things.Nodes;

namespace Slipways.General.UI.Tooltips.CtrlHighlights;

[Transient]
public class CtrlTooltipWatcher : Model
{
    /// <summary>
    /// Remembers the last pressed state so that the view is spawned or discarded only when the
    /// state changes, not on every event.
    /// </summary>
    private Latch<bool> _ctrlState = false;
    private HVCtrlTooltips? _view;
    
    protected override void OnInitialize()
    {
        World.Only<CommonControls>().ListenTo(Events.AfterChanged, UpdateKeys, this);
        World.EventSystem.ListenTo(EventSelector.ThingsOfType<MainMapCursor>(),
            PadCursorControl.Events.SelectionChanged, this, UpdateKeys);
    }

    private void UpdateKeys()
    {
        bool keyPressed = World.Only<CommonControls>().ColonizationOverlayKeyPressed();
        if (Main.States.GameState.Current.InputMethod == General.InputMethods.InputMethod.Gamepad)
        {
            var cursor = World.Only<MainMapCursor>();
            bool hasPlanning = World.Any<IPlannedOperation>() != null;
            bool pointingAtSomething = cursor.PadAware.IsActive && cursor.PadAware.SelectedModel != null;
            // On a gamepad the key alone is not enough: the overlay is suppressed while the cursor
            // points at a model or any planned operation exists.
            keyPressed = keyPressed && !pointingAtSomething && !hasPlanning;
        }
        
        if (_ctrlState.WasNot(keyPressed))
        {
            if (keyPressed)
            {
                _view = Services.Get<ViewSystem>().SpawnHeadless<HVCtrlTooltips>();
            }
            else
            {
                _view?.Discard();
                _view = null;
            }
        }
    }

    public bool HasCtrlTooltip(INode node)
    {
        return _view?.HasTooltip(node) ?? false;
    }
}
