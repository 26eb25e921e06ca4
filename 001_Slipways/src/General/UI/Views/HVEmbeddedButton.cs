/*
 * Attaches a lightweight headless view to an existing Unity button so it gets click and hover
 * sounds, a tooltip and a hover cursor from the view system. Bind adds the component to the
 * button's own GameObject, registers it and wires it to the owner, which discards it before the
 * owner itself goes. Tooltip and cursor are both computed on demand from the button's current
 * interactable flag.
 */
using System;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.Cursors;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Views
{
    // A light headless view intended for simple buttons defined in prefabs.
    // Not likely to work for any case besides buttons that should be interactable in all game states.
    [NoPrefab]
    public class HVEmbeddedButton : HeadlessView, ITooltipped, IUIAware, IHoverableView, ICursorOnHover
    {
        public class Settings
        {
            public Func<bool, Tooltip> tooltip;
            public bool handCursor = true;
            public bool clickSound = true;
            public bool hoverSound = true;
        }

        Settings _settings;
        IView _owner;
        Button _button;

        public static HVEmbeddedButton Bind(IView owner, Button button, ViewSystem views, Settings settings)
        {
            var view = button.gameObject.AddComponent<HVEmbeddedButton>();
            views.BindHeadless(view);
            view.Setup(owner, button, settings);
            return view;
        }

        void Setup(IView view, Button button, Settings settings)
        {
            _settings = settings;
            _owner = view;
            _button = button;
            ((IEventSource)_owner).ListenTo(View.Events.BeforeViewDiscarded, () => Discard(), owner: this);
            if (_settings.clickSound)
                _button.onClick.AddListener(() => SoundCue.ButtonClick.Play());
            if (_settings.hoverSound)
                ListenTo<bool>(Hovering.Events.HoverChanged, hovered =>
                {
                    if (hovered)
                        SoundCue.ButtonHover.Play();
                }, owner: this);
        }
        
        public UIResult Handle(UIEvent evt)
        {
            switch (evt)
            {
                case UIEPointTo: return UIResult.Handled;
                default: return UIResult.Ignored;
            }
        }

        /// <summary>
        /// The tooltip factory receives the interactable flag, letting it describe a disabled
        /// button differently; with no factory an empty tooltip is returned.
        /// </summary>
        public Tooltip GenerateTooltip() => _settings.tooltip?.Invoke(_button.interactable) ?? Tooltip.Empty;

        /// <summary>
        /// The hand appears only for an interactable button with handCursor set; any other
        /// combination gets the arrow.
        /// </summary>
        public MouseCursor Cursor => !_button.interactable || !_settings.handCursor
            ? MouseCursor.DefaultArrow
            : MouseCursor.PointyHand;
    }
}
