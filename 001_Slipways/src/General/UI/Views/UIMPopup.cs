/*
 * A transient popup model that lists UI blocks in a spawned VPopup view and reports how it was
 * closed through one callback. Perform passes the chosen action to the callback and closes,
 * Dismiss passes null instead, and a UIDismissed event from any thing closes it directly. While
 * open it supplies game state overrides through DesiredGameState.
 */
using Meve.Worlds.Views;
using System;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.States;
using Slipways.General.UI.BlockLists;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.General.UI.Views
{
    [Transient, SpawnsView(typeof(VPopup))]
    public class UIMPopup : Model, IStateSource
    {
        public class Settings
        {
            public float? width;
            public bool center;
            public bool dismissible = true;
            public GameStateOverrides gameState;
            public bool suppressTooltips;
            public bool slideIntoView;
        }

        Action<object> _callback;

        public IReadOnlyList<IUIBlock> Blocks { get; }
        public HVBlockList BlockList => ((VPopup) MainView).BlockList;

        Settings _settings;
        public Settings CurrentSettings => _settings;

        public UIMPopup(IReadOnlyList<IUIBlock> blocks, Settings settings = null)
        {
            _settings = settings ?? new Settings();
            Blocks = blocks;
        }

        protected override void OnInitialize()
        {
            // This listener discards without calling the callback and without checking
            // dismissible.
            World.EventSystem.ListenTo(
                EventSelector.AllThings(), 
                GameState.Events.UIDismissed, owner: this, Discard, priority: 0);
            Trigger(GameState.Events.TooltipsDismissed, this);
            SoundCue.PopupOpened.Play();
        }

        public void StickTo(IView view, Vector3 offsetCamSpace)
        {
            Services.Get<General.Canvases.CanvasService>().StickTogether(
                MainView.GetComponent<RectTransform>(), view.transform, offsetCamSpace);
            ((VPopup)MainView).SlideIntoView(view.transform);
        }

        public void OnAction(Action<object> callback) => _callback = callback;

        public void Perform(object action)
        {
            // Once discarded, further actions are dropped, so a second click cannot run the
            // callback twice.
            if (WasDiscarded)
                return;
            _callback?.Invoke(action);
            Discard();
        }

        public void Dismiss()
        {
            // Non-dismissible popups ignore Dismiss entirely and close only through Perform or the
            // UIDismissed event.
            if (!_settings.dismissible)
                return;
            _callback?.Invoke(null);
            SoundCue.PopupClosed.Play();
            Discard();
        }

        public GameStateOverrides DesiredGameState()
        {
            // Tooltip suppression passes the popup's own GameObject to LimitTooltips, on the
            // supplied or default overrides alike.
            var overrides = _settings.gameState ?? GameStateOverrides.Make(10);
            if (_settings.suppressTooltips)
                overrides.LimitTooltips(MainView.gameObject);
            return overrides;
        }
    }
}
