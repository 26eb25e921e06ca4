/*
 * A small clickable icon parented onto another view, visible only while that view or the icon
 * itself is hovered. Spawn creates it headless, and Setup then attaches and positions it. Setup
 * also ties the icon's lifetime to the target's discard, and re-checks visibility whenever hover
 * changes on any thing. The icon shows a pointing-hand cursor.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Cursors;
using Slipways.General.UI;
using UnityEngine;
using UnityEngine.UI;
using HoverOwner = Meve.Worlds.UI.Extensions.Hovers.Hovering;

namespace Slipways.Main.Things.Nodes.Views
{
    [UsesPrefab("UI/HVPiggybackIcon")]
    public class HVPiggybackIcon : HeadlessView, ICursorOnHover, Meve.Worlds.UI.IUIAware
    {
        public class Settings
        {
            public View TargetView { get; set; }
            /// <summary>
            /// By default the icon's centre sits on the target's left edge, vertically centred.
            /// </summary>
            public UIPositioning Positioning { get; set; } = new UIPositioning()
            {
                Anchor = new Vector2(0, 0.5f),
                Pivot = new Vector2(0.5f, 0.5f),
                Offset = Vector2.zero,
            };
        }

        public RectTransform mainTransform;
        public Image iconImage;
        public Button button;
        public GameObject mainGob;

        private Settings _settings;

        public static HVPiggybackIcon Spawn(ViewSystem views, Settings settings)
        {
            var view = views.SpawnHeadless<HVPiggybackIcon>();
            view.Setup(settings);
            return view;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;
            // Passing false keeps local values, so Positioning is applied relative to the target
            // instead of preserving the world position.
            mainTransform.SetParent(_settings.TargetView.transform, false);
            _settings.Positioning.ApplyTo(mainTransform);

            _settings.TargetView.ListenTo(View.Events.AfterViewDiscarded, () => Discard(), this);

            World.EventSystem.ListenTo(
                Meve.Worlds.Events.EventSelector.AllThings(),
                HoverOwner.Events.HoverChanged, this, UpdateHover
            );

            // Sets the initial visibility, since no hover change may arrive before the icon is
            // first shown.
            UpdateHover();
        }

        private void UpdateHover()
        {
            var value = DetermineVisibility();
            mainGob.SetActive(value);
        }

        private bool DetermineVisibility()
        {
            var hovered = World.Only<HoverOwner>().Hovered;

            // Counting the icon's own hover keeps it visible when the pointer moves from the
            // target onto the icon.
            if (hovered == this)
            {
                return true;
            }
            else if (hovered == _settings.TargetView)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Meve.Worlds.UI.UIResult Handle(Meve.Worlds.UI.Events.UIEvent evt)
        {
            // Only pointing events are reported as handled, and every other UI event is left to
            // other handlers.
            if (evt is Meve.Worlds.UI.Events.UIEPointTo)
            {
                return Meve.Worlds.UI.UIResult.Handled;
            }

            return Meve.Worlds.UI.UIResult.Ignored;
        }

        public MouseCursor Cursor => MouseCursor.PointyHand;
    }
}
