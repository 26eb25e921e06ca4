/*
 * Ties an ingame menu overlay to its own PagedUI, which starts at PageIngameMenu with the menu
 * centered. The model and the UI tear each other down: discarding the UI discards the model, and
 * discarding the model closes the UI unless it is already gone. The view sits on the dialogs
 * canvas layer and puts a dimming modal blocker behind itself. Dismissing the blocker discards the
 * model, which in turn closes the UI.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Paged;
using UnityEngine;

namespace Slipways.Menus.InteractivePages;

[Transient]
[SpawnsView(typeof(VIngameMenuTab))]
public class UIMIngameMenuTab: Model
{
    public PagedUI UI { get;  set; }
    protected override void OnInitialize()
    {
        var ui = World.Add(new PagedUI());
        // PageIngameMenu reads "menu_position" through PagedUI.Prop, so this centers the pause
        // window.
        ui.SetProp("menu_position", new Vector2(0.5f, 0.5f));
        ui.StartWith(new PageIngameMenu());
        UI = ui;
        UI.ListenTo(Model.Events.AfterDiscarded, Discard, this);
    }

    protected override void OnDiscard()
    {
        // The check keeps Close from running on a UI whose own discard triggered this teardown.
        if(!UI.WasDiscarded)
            UI?.Close();
    }
}

[NoPrefab]
public class VIngameMenuTab : Meve.Worlds.Views.View<UIMIngameMenuTab>
{
    public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

    protected override void OnMount()
    {
        // The blocker is spawned on the parent transform at 0.85 dimming, on the dialogs
        // interaction layer, with this view as its owner.
        HVModalBlocker.Spawn(ViewSystem, transform.parent as RectTransform, new HVModalBlocker.Settings
        {
            dimming = .85f,
            interactionLayer = Main.States.Interactions.InteractionLayer.Dialogs,
            dismissalEvents = HVModalBlocker.EventTypes.DefaultDismissal,
            whenDismissed = WhenDismissed,
            owner = this
        });
    }
    private bool WhenDismissed(HVModalBlocker.EventTypes et)
    {
        Target.Discard();
        return false;
    }
}
