/*
 * Spawns a headless view that sits just beneath a window and catches pointer, scroll and Escape
 * input, turning the configured events into dismissal attempts and fading an optional dimming
 * image in and out. The parameter overload of Spawn builds a Settings object and forwards it to
 * the Settings overload. That overload positions the view, stores the settings, ties the view's
 * lifetime to an optional owner and starts the fade-in. Handle matches each event against
 * dismissalEvents, and HandleDismissalAttempt asks whenDismissed whether to close.
 */
using System;
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.DumbElements;

/// <summary>
/// A modal blocker, intended to be used in HVs to block UI interaction under a window
/// and dismiss it. If you need something more complicated, use <see cref="DVBlockInteraction"/>.
/// </summary>
[UsesPrefab("UI/HVModalBlocker")]
public class HVModalBlocker : HeadlessView, IUIAware, IGlobalKeyHandler, IInteractionLayerMember
{
    public Image? blockingImage;

    public static HVModalBlocker Spawn(
        ViewSystem views, RectTransform parent,
        RectTransform? moveUnder = null,
        Func<EventTypes, bool>? whenDismissed = null,
        EventTypes dismissalEvents = EventTypes.DefaultDismissal,
        EventTypes passthroughEvents = EventTypes.None,
        InteractionLayer? interactionLayer = null,
        IView? owner = null
    ) {
        // This overload leaves blockHover, dimming and name at false, 0 and null, so blockers made
        // through it never block hover and never tween the dimming image.
        var settings = new Settings {
            moveUnder = moveUnder,
            whenDismissed = whenDismissed,
            dismissalEvents = dismissalEvents,
            passthroughEvents = passthroughEvents
        };
        // Set after the initializer so that a null argument keeps the Settings default of
        // MapObjects instead of overwriting it.
        settings.interactionLayer = interactionLayer ?? settings.interactionLayer;
        settings.owner = owner;
        return Spawn(views, parent, settings);
    }
    
    public static HVModalBlocker Spawn(ViewSystem views, RectTransform parent, Settings settings) {
        var hv = views.SpawnHeadless<HVModalBlocker>(parent);
        if (settings.name is not null) hv.gameObject.name = settings.name;
        var transform = hv.GetComponent<RectTransform>();
        if (settings.moveUnder != null) {
            // Sibling indices only order children of one parent, so moveUnder's index means
            // nothing to the blocker unless both share a parent.
            if (settings.moveUnder.parent != transform.parent) {
                throw new InvalidOperationException(
                    $"Can't move under {settings.moveUnder.gameObject.name}, " +
                    $"our parents are different."
                );
            }
            // Taking the window's index pushes the window one slot later, so the blocker draws
            // just behind it. For example, a window at index 3 moves to 4 and the blocker takes 3.
            transform.SetSiblingIndex(settings.moveUnder.GetSiblingIndex());
        }

        // Settings must be stored before AnimateIn, because AnimateIn reads dimming and Handle
        // reads every other field.
        hv._settings = settings;
        // When the owner view is discarded, the blocker is discarded with it.
        settings.owner?.ListenTo<View>(View.Events.AfterViewDiscarded, () => hv.Discard(false), hv);
        
        hv.AnimateIn();

        return hv;
    }

    /// <summary>
    /// Lets the discard wait for the fade-out tween. It returns null when there is no dimming and
    /// so nothing to wait for.
    /// </summary>
    protected override Pollable? OnDiscard()
    {
        Tween? tween = AnimateOut();
        return tween is null ? null : tween.WaitFor();
    }
        
    public void Dismiss()
    {
        Discard(false);
    }
    
    public class Settings
    {
        public RectTransform? moveUnder;
        public Func<EventTypes, bool>? whenDismissed;
        public EventTypes dismissalEvents = EventTypes.DefaultDismissal;
        public EventTypes passthroughEvents;
        public InteractionLayer interactionLayer = InteractionLayer.MapObjects;
        /// <summary>
        /// When true, pointing events stop at the blocker, so elements under it get no hover.
        /// </summary>
        public bool blockHover;
        /// <summary>
        /// Target alpha of blockingImage. A value of 0 or less skips both fade tweens.
        /// </summary>
        public float dimming;

        public IView? owner;
        public string? name;
    }

    private Settings _settings = null!;
    public InteractionLayer InteractionLayer => _settings.interactionLayer;

    public UIResult Handle(UIEvent evt)
    {
        // Hover is checked first and never counts as a dismissal attempt.
        if (evt is UIEPointTo && _settings.blockHover) return UIResult.Handled;
        if (evt is UIEMouseDown { IsLeft:  true }  && _settings.dismissalEvents.HasFlag(EventTypes.LeftClick)) {
            return HandleDismissalAttempt(EventTypes.LeftClick);
        }
        if (evt is UIEMouseDown { IsLeft:  false } && _settings.dismissalEvents.HasFlag(EventTypes.OtherClicks)) {
            return HandleDismissalAttempt(EventTypes.OtherClicks);
        }
        if (evt is UIEMouseScroll                 && _settings.dismissalEvents.HasFlag(EventTypes.Zooming)) {
            return HandleDismissalAttempt(EventTypes.Zooming);
        }

        if (evt is UIEKeyDown { Key: KeyCode.Escape } && _settings.dismissalEvents.HasFlag(EventTypes.Escape)) {
            return HandleDismissalAttempt(EventTypes.Escape);
        }
        return UIResult.Ignored;
    }

    private UIResult HandleDismissalAttempt(EventTypes type)
    {
        // A missing callback counts as a refusal, so the blocker stays open. A callback may also
        // close things itself and return false, as VHUDTab does.
        if (_settings.whenDismissed?.Invoke(type) ?? false) {
            Dismiss();
        }
        // Example: with LeftClick in both dismissalEvents and passthroughEvents, a left click
        // tries to dismiss and still reaches lower layers (Ignored), while Escape alone returns
        // Handled.
        return _settings.passthroughEvents.HasFlag(type) ? UIResult.Ignored : UIResult.Handled;
    }

    private Tween? AnimateIn()
    {
        // Killing tweens with this id stops a running fade so the in and out tweens never both
        // drive the alpha.
        DOTween.Kill(this);
        if (_settings.dimming > 0) {
            return blockingImage!.DoAlpha(_settings.dimming, 0.3f).SetId(this);
        }

        return null;
    }
    
    private Tween? AnimateOut()
    {
        DOTween.Kill(this);

        if (_settings.dimming > 0) {
            return blockingImage!.DoAlpha(0, 0.2f).SetId(this);
        }
        return null;
    }

    /// <summary>
    /// Values are powers of two so they combine as flags: DefaultDismissal is 9 (1|8) and All is
    /// 15.
    /// </summary>
    [Flags]
    public enum EventTypes
    {
        LeftClick = 1,
        OtherClicks = 2,
        Zooming = 4,
        Escape = 8,
        None = 0,
        DefaultDismissal = LeftClick | Escape,
        DefaultPassthrough = 0,
        AllClicks = LeftClick | OtherClicks,
        All = AllClicks | Zooming | Escape
    }
}
