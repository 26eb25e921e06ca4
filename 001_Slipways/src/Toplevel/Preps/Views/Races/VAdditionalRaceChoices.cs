using System.Collections.Generic;
using System.Linq;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Empires.Races;
using JetBrains.Annotations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Lists;
using Slipways.General.UI.LayoutExtensions;
using Slipways.General.UI.Views;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Races
{
    [UsesPrefab("Preparation/VAdditionalRaceChoices")]
    public class VAdditionalRaceChoices : View<UIMAdditionalRaceChoices>, ISupportsPadNavigation
    {
        #region Prefab configuration

        public RectTransform mainTransform;
        public RectTransform host;
        public HGroup hostGroup;
        public VCLimitCanvasScaling scaleLimiter;

        #endregion

        #region Setup

        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

        protected override void OnMount()
        {
            mainTransform.anchorMin = mainTransform.anchorMax = Target.MainPosition;
            UpdateViews();
            ApplyScalingIfNeeded();
            
            Target.ListenTo(Model.Events.AfterChanged, UpdateViews, this);
        }

        protected override Pollable OnDiscard()
        {
            // Copied to an array first because discarding a view may change the list while it is
            // being walked.
            _detailViews.ToArray().ForEach(dv => dv?.Discard(false));
            return null;
        }
        
        private void ApplyScalingIfNeeded()
        {
            float w = Target.ShownRaces.Count;
            float hgSpacing = hostGroup.spacing;
            // Total width of all shown blocks plus gaps between them plus a 50 unit margin; e.g. 3
            // races at 360 with spacing 20 gives 1080 + 40 + 50 = 1170.
            float rtW = w * (Target.BlockWidth ?? 360f) + hgSpacing * (Target.ShownRaces.Count - 1) + 50f;

            // Converts layout units to screen pixels using the canvas scale and the limiter's
            // adjustment before comparing with the screen width.
            float fullW = Services.Get<CanvasService>().MainCanvas.transform.localScale.x * scaleLimiter.GetAdjustment() * rtW;
            float scW = Screen.width;

            // Only shrinks, never enlarges; e.g. 2340 pixels on a 1920 screen scales the host by
            // about 0.82. Runs only at mount, so later changes to ShownRaces are not rescaled.
            if (fullW > scW)
            {
                float fix = scW / fullW;
                host.localScale = Vector3.one * fix;
            }
        }

        #endregion

        #region Views

        private List<HVRaceDetail> _detailViews;
        private IManagesPadNavigation _padManager;

        private void UpdateViews()
        {
            _detailViews ??= new List<HVRaceDetail>();
            
            // Keeps one detail view per shown race, reusing matching views and discarding ones for
            // races no longer shown.
            _detailViews.Sync(Target.ShownRaces,
                matches: (view, race) => view.Race == race,
                create: CreateView,
                discard: view => view.Discard(false)
            );
        }

        [NotNull]
        private HVRaceDetail CreateView([NotNull] Race race)
        {
            var hv = HVRaceDetail.Spawn(ViewSystem, race, new HVRaceDetail.Settings
            {
                ParentTransform = host,
                Segments = Target.RaceSegments,
                PortraitScale = Target.PortraitScale ?? 1f,
                BlockWidth = Target.BlockWidth,
                AllowRemoval = false,
                ActionHandler = ReactToDetailAction
            });

            // Tied to the detail view's lifetime so the listener ends when that view is discarded.
            Target.ListenTo(Model.Events.AfterChanged, () => hv.RefreshSelectionsInSegments(), hv);
            return hv;
        }

        private void ReactToDetailAction(object action)
        {
            Target.ActionHandler?.Invoke(action);
        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            _padManager = mpn;

            foreach (var view in _detailViews)
            {
                view.SetupGamepadControls(png, mpn);
            }
        }
        
        #endregion
    }
}
