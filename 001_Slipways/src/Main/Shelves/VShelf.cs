/*
 * View on the HUD canvas layer that shows one VShelfButton per available button and routes hotkeys
 * to them. On each shelf change, Sync keeps the views whose target is still available, spawns
 * missing ones and discards the rest. Any view more than one unit from its slot then slides there.
 * As a global key handler, it presses the first button whose hotkey matches the key down and marks
 * the event handled.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Lists;
using Slipways.Main.Shelves.Views;
using UnityEngine;

namespace Slipways.Main.Shelves;

[UsesPrefab("UI/VShelf")]
public class VShelf : View<UIMShelf>, IGlobalKeyHandler
{
    public override Transform DetermineHost() =>
        Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

    protected override void OnMount()
    {
        Target.ListenTo(UIMShelf.Events.AfterChanged, UpdateShelfContents, this);
        UpdateShelfContents();
    }

    public UIResult Handle(UIEvent evt)
    {
        if (evt is UIEKeyDown keyDown)
        {
            foreach (var item in Target.Buttons)
            {
                if (item.HotKey is not null && item.HotKey.Grab(World).MatchesEvent(keyDown))
                {
                    _buttonViews.First(v => v.Target == item).SimulatePress();
                    return UIResult.Handled;
                }
            }
        }
        
        return UIResult.Ignored;
    }
    
    private void UpdateShelfContents()
    {
        var activeButtons = Target.Buttons.Where(b => b.IsAvailable).ToArray();
        _buttonViews.Sync(activeButtons, (bv, b) => bv.Target == b, b =>
        {
            var index = activeButtons.IndexOf(b);
            return InitializeNewView(b, index);
        }, v => v.Discard());
        
        int i = 0;
        foreach (var bv in _buttonViews)
        {
            var prev = bv.mainTransform.anchoredPosition;
            var desired = DesiredPos(i);
            // sqrMagnitude above 1 means the view is more than one unit away, so views already in
            // place are not animated again.
            if ((prev - desired).sqrMagnitude > 1)
                bv.AnimateToPosition(desired);
            ++i;
        }
    }

    private VShelfButton InitializeNewView(ShelfButton target, int index)
    {
        // New views snap to dropOffset below their slot, which is 100 units down by default. The
        // loop after Sync then finds them off their slot and animates them up.
        var position = DesiredPos(index) + dropOffset;
        var view = ViewSystem.SpawnView<VShelfButton>(target, true, true, buttonHost);
        view.SnapToPosition(position);
        return view;
    }

    /// <summary>
    /// Slots run leftward from the host origin; with spacing 60, index 2 sits at (-120, 0).
    /// </summary>
    private Vector2 DesiredPos(int index) => Vector2.left * (index * spacing);

    public RectTransform buttonHost;

    public Vector2 dropOffset = Vector2.down * 100;

    public float spacing;

    private List<VShelfButton> _buttonViews = new();
}
