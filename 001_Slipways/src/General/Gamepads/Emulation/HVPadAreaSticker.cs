/*
 * Places a headless view on the Labels canvas layer that gives a view's screen area a gamepad
 * rectangle, sized from Settings and pinned to the owner's transform. Spawn must be used, since it
 * is what calls Setup. Setup sizes both rectangles and ties the sticker's lifetime to the owner:
 * the owner's BeforeViewDiscarded event discards it. Register then hands the rectangles to a
 * PadAware.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using Meve.Worlds.Attributes;
    using Meve.Worlds.Events;
    using Meve.Worlds.Views;
    using Slipways.General.Canvases;
    using UnityEngine;

    [UsesPrefab("Gamepad/HVGamepadAreaSticker")]
    public class HVPadAreaSticker : HeadlessView
    {
        public RectTransform mainTransform;
        public RectTransform navTransform;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
        }

        public static HVPadAreaSticker Spawn(ViewSystem views, Settings settings)
        {
            var view = views.SpawnHeadless<HVPadAreaSticker>(parent: null);
            view.Setup(settings);
            return view;
        }

        private Settings _settings;

        private void Setup(Settings settings)
        {
            _settings = settings;
            mainTransform.sizeDelta = _settings.Size;
            mainTransform.pivot = _settings.Pivot;
            // With no NavSize, the navigation rectangle takes the main size, so it is always sized
            // before Register runs.
            navTransform.sizeDelta = _settings.NavSize ?? _settings.Size;

            var canvasSvc = Services.Get<CanvasService>();
            canvasSvc.StickTogether(mainTransform, _settings.Owner.transform, null, null, false);

            // Passing this as the listener context ties the subscription to the sticker rather
            // than the owner.
            _settings.Owner.ListenTo(View.Events.BeforeViewDiscarded, () =>
            {
                Discard();
            }, this);
        }

        public void Register(PadAware pa)
        {
            // A separate navigation rectangle is passed only when NavSize was set, even though
            // navTransform is always sized.
            if (_settings.NavSize != null)
            {
                pa.Transform(mainTransform, navTransform);
            }
            else
            {
                pa.Transform(mainTransform);
            }
        }

        public class Settings
        {
            public IView Owner { get; set; }
            public Vector2 Size { get; set; }
            public Vector2? NavSize { get; set; }
            /// <summary>
            /// Defaults to the centre, (0.5, 0.5).
            /// </summary>
            public Vector2 Pivot { get; set; } = Vector2.one * 0.5f;
        }
    }
}
