using System.Collections.Generic;
using System.Linq;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Empires.Races;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Lists;
using Slipways.General.UI;
using Slipways.General.UI.LayoutExtensions;
using Slipways.General.UI.Views;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Races.Perks;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Races
{
    [UsesPrefab("Preparation/VRaceSelector")]
    public class VRaceSelector : View<UIMRaceSelection>, ISupportsPadNavigation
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
            _detailViews.ToArray().ForEach(dv => dv?.Discard(false));
            _selector?.Discard(false);
            return null;
        }
        
        private void ApplyScalingIfNeeded()
        {
            // Width is sized for the full RaceCount, not the current member count, so the layout
            // stays the same as races are added; e.g. 4 races at 360 with spacing 10 gives 1440 +
            // 30 + 50 = 1520.
            float w = Target.RaceCount;
            float hgSpacing = hostGroup.spacing;
            float rtW = w * (Target.BlockWidth ?? 360f) + hgSpacing * (Target.RaceCount - 1) + 50f;

            float fullW = Services.Get<CanvasService>().MainCanvas.transform.localScale.x * scaleLimiter.GetAdjustment() * rtW;
            float scW = Screen.width;

            if (fullW > scW)
            {
                float fix = scW / fullW;
                host.localScale = Vector3.one * fix;
            }
        }

        #endregion

        #region Views

        private List<HVRaceDetail> _detailViews;
        private VRaceSingleSelector _selector;
        public IReadOnlyList<HVRaceDetail> DetailViews => _detailViews;

        private void UpdateViews()
        {
            var updateSelector = false;
            // The first call always builds the single selector even when syncing changes nothing.
            if (_detailViews == null)
            {
                _detailViews = new List<HVRaceDetail>();
                updateSelector = true;
            }

            var didSomething = _detailViews.Sync(Target.Council.Members,
                matches: (view, member) => view.Race == member.Race,
                create: CreateView,
                discard: view => view.Discard(false));
            // The selector is rebuilt only when membership changed, so it moves behind the detail
            // views and reflects the free slots.
            if (didSomething || updateSelector)
            {
                UpdateSelector();
            }
        }

        private HVRaceDetail CreateView(CouncilMember member)
        {
            var vModel = World.Only<UIMRaceSelection>();
            var hv = HVRaceDetail.Spawn(ViewSystem, member.Race, new HVRaceDetail.Settings
            {
                ParentTransform = host,
                Segments = vModel.RaceSegments,
                PortraitScale = vModel.PortraitScale ?? 1f,
                BlockWidth = vModel.BlockWidth,
                AllowRemoval = !vModel.LockRaces,
                ActionHandler = ReactToDetailAction
            });

            // Listener lives as long as the detail view, so discarded views stop refreshing.
            vModel.ListenTo(Model.Events.AfterChanged, () => hv.RefreshSelectionsInSegments(), hv);
            return hv;
        }

        private void ReactToDetailAction(object action)
        {
            if (action is PerkKind p)
            {
                Target.TogglePerk(p);
            }
            else if (action is string s && s.StartsWith("remove:"))
            {
                // Action strings have the form "remove:" followed by a race id, which must exist
                // in Race.All.
                var raceId = s.Replace("remove:", "");
                Target.DeselectRace(Race.All[raceId]);
            }
        }

        #endregion

        #region Selector

        private void UpdateSelector()
        {
            _selector?.DiscardIfNeeded();
            // An empty slot selector is shown only while fewer than RaceCount races are chosen.
            if (Target.RaceCount - Target.Council.Members.Count() > 0)
            {
                _selector = ViewSystem.SpawnView<VRaceSingleSelector>(Target, false, true, host);
            }
            // Gamepad navigation is rebuilt because the selector may have appeared or vanished.
            _padManager?.RefreshGamepad();
        }
        
        #endregion
        
        #region Gamepad support

        private IManagesPadNavigation _padManager;

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            _padManager = mpn;

            _selector?.SetupGamepadControls(png, mpn);
            foreach (var view in _detailViews)
            {
                view.SetupGamepadControls(png, mpn);
            }
        }
        
        #endregion
    }
}
