/*
 * Base for model views shown as HUD tabs on the dialog canvas layer. On mount it places a modal
 * blocker just behind the tab so that outside left clicks or Escape close the tab. The tab also
 * closes when any model raises UIDismissed. Discarding the view dismisses the blocker.
 */
using Meve.Async;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.UI.DumbElements;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.General.UI.Huds;

public abstract class VHUDTab<T> : View<T> where T : Model
{
    HVModalBlocker? _blocker;
    
    /// <seealso cref="CanvasLayer.Dialogs"/>
    public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

    protected override void OnMount()
    {
        _blocker = HVModalBlocker.Spawn(
            ViewSystem,
            (RectTransform)transform.parent,
            moveUnder: (RectTransform) transform,
            dismissalEvents: HVModalBlocker.EventTypes.DefaultDismissal | HVModalBlocker.EventTypes.Escape,
            whenDismissed: _ =>
            {
                // Discards the model rather than the blocker and returns false, so the blocker
                // stays up until this view's OnDiscard dismisses it.
                Target.Discard();
                return false;
            }
        );
        
        World.EventSystem.ListenTo<Model>( 
            EventSelector.AllThings(), GameState.Events.UIDismissed, 
            this, () => Target.Discard()
        );
    }

    protected override Pollable? OnDiscard()
    {
        // Relies on OnMount having run; _blocker is null before that.
        _blocker!.Dismiss();
        return null;
    }
}
