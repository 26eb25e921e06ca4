/*
 * Shows the selected ranked week as a heading between previous and next arrows, with either an
 * archived note or the time left in the current week below it. It rebuilds whenever
 * UIMRankedSelector changes. Arrow clicks and gamepad shoulder buttons both go through React to
 * move the selector. After each refresh, the pad navigation manager is told to rescan.
 */
using Meve.Utilities;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Gamepads.Views;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Toplevel.Ranked.API;
using TMPro;
using UnityEngine;

namespace Slipways.Toplevel.Ranked.Views
{
    [UsesPrefab("Ranked/HVWeekSwitcher")]
    public class HVWeekSwitcher : HVBlockBasedInfo, ISupportsPadNavigation
    {
        public static HVWeekSwitcher Spawn(ViewSystem views, HVBlockBasedInfo.Settings settings)
        {
            var me = views.SpawnHeadless<HVWeekSwitcher>();
            me.Setup(settings);
            return me;
        }
        
        /// <summary>
        /// This is cached in Setup, and every other member reads it, so Setup has to run before any
        /// refresh or visibility check.
        /// </summary>
        private UIMRankedSelector _ranked;
        
        private void Setup(HVBlockBasedInfo.Settings settings)
        {
            BaseSetup(settings);
            _ranked = World.Only<UIMRankedSelector>();
            _ranked.ListenTo(Model.Events.AfterChanged, Refresh, this);
        }
        
        protected override IEnumerable<IUIBlock> GenerateBlocks()
        {
            // With no selected week, the view produces nothing, which matches ShouldBeVisible.
            if (!_ranked.SelectedWeek.HasValue) yield break;

            // This opens the horizontal row, which the Block.End after the next arrow closes.
            yield return new BHorizontal("alignment", TextAnchor.MiddleCenter);

            yield return new BGenericButton()
            {
                Prefab = "BlkHVBigArrowButton",
                Icon = "icon_prev",
                Size = new Vector2(30, 30),
                IconSize = new Vector2(24, 30),
                Action = "left",
                Enabled = _ranked.CanGoToPrevious()
            };
            
            var weekNumber = _ranked.SelectedWeek.Value;
            // Positive weeks show as they are. Week numbers of 0 or less are shifted so that
            // RankedMinWeek shows as 1. For example, if RankedMinWeek were -3, week -3 would show
            // as 1 and week 0 as 4.
            if (weekNumber <= 0) weekNumber = weekNumber - FeatureFlags.RankedMinWeek + 1;
            var weekLabel = "menus.ranked.week_no".L(null, weekNumber);
            weekLabel = weekLabel.WithSize(1.4f);
            yield return new BTextBox(weekLabel, "style", TextStyle.CenteredMenuHeading,
                "width", 240, "lockWidth", true, "align", TextAlignmentOptions.Center);
            
            yield return new BGenericButton()
            {
                Prefab = "BlkHVBigArrowButton",
                Icon = "icon_next",
                Size = new Vector2(30, 30),
                IconSize = new Vector2(24, 30),
                Action = "right",
                Enabled = _ranked.CanGoToNext()
            };

            yield return Block.End();

            yield return Block.Space(4);
            
            var data = _ranked.Page;
            if (data != null)
            {
                // Any week other than the server's current one is labeled archived instead of
                // showing a countdown.
                if (data.SeedInfo.week != data.SeedInfo.current)
                {
                    yield return Block.Text("menus.ranked.archived".LS(), align: TextAlignmentOptions.Center);
                }
                else
                {
                    // The time left is measured in UTC against the week's end.
                    var timeLeft = data.SeedInfo.ends - System.DateTime.UtcNow;
                    var hours = (float) timeLeft.TotalHours;
                    string tlString;
                    // From 3 hours up, whole hours are shown, truncated, so 5.8 hours reads as 5.
                    // Below that, minutes are rounded up, so 2.01 hours gives 120.6 and shows 121.
                    // A week already past its end is clamped to 1 minute.
                    if (hours >= 3)
                        tlString = Localization.Plural((int) hours, "unit.hour");
                    else
                    {
                        var minutes = hours * 60;
                        minutes = Mathf.Max(1, minutes);
                        tlString = Localization.Plural(Mathf.CeilToInt(minutes), "unit.minute");
                    }
                
                    yield return Block.Text("menus.ranked.time_remaining".LS(null, tlString), align: TextAlignmentOptions.Center);
                }
            }
        }
        
        protected override bool ShouldBeVisible() => _ranked.SelectedWeek.HasValue;

        protected override void React(object action)
        {
            if (action is string str)
            {
                if (str == "left") _ranked.GoToPrevious();
                else if (str == "right") _ranked.GoToNext();
            }
        }
        
        /// <summary>
        /// This is null until SetupGamepadControls runs, so refreshes before then skip the rescan.
        /// </summary>
        private IManagesPadNavigation _padManager;
        
        protected override void WhenRefreshed()
        {
            // A refresh rebuilds the arrow buttons, so the navigation manager rescans to pick up
            // the new items.
            _padManager?.RefreshGamepad();
        }
        
        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            // List may still be null when the controls are set up. In that case the shoulder
            // shortcuts are registered without scanning any items.
            if (List != null) png.ScanItemsFrom(List);
            // The shoulder buttons send the same "left" and "right" actions as the on-screen
            // arrows.
            png.Button(PadBtn.LeftShoulder).Shortcut().Hint("previous", Slipways.General.Gamepads.Hints.HintPriority.Previous)
                .Do(() => React("left"));
            png.Button(PadBtn.RightShoulder).Shortcut().Hint("next", Slipways.General.Gamepads.Hints.HintPriority.Next)
                .Do(() => React("right"));
            _padManager = mpn;
        }
    }
}
