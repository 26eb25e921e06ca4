using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Persistence;
using Slipways.Toplevel.Ranked.API;
using UnityEngine;

namespace Slipways.Toplevel.Ranked.Views
{
    /// <summary>
    /// Leaderboard panel: the top places, then the places around the player, with a divider
    /// wherever the place numbers skip.
    /// </summary>
    [UsesPrefab("Ranked/HVHighscoreTable")]
    public class HVHighscoreTable : HVBlockBasedInfo
    {
        public static HVHighscoreTable Spawn(ViewSystem views, HVBlockBasedInfo.Settings settings)
        {
            var me = views.SpawnHeadless<HVHighscoreTable>();
            me.Setup(settings);
            return me;
        }
        
        private void Setup(HVBlockBasedInfo.Settings settings)
        {
            BaseSetup(settings);
            // Row counts depend on UI scale, so they are read once here; a scale change after
            // spawning is not picked up.
            FigureLengthsOut();
            World.Only<UIMRankedSelector>().ListenTo(Model.Events.AfterChanged, ReactToChange, this);
        }
        
        private void ReactToChange() => Refresh();

        /// <summary>
        /// Rows sorted by ascending minScale; FigureLengthsOut takes the last row whose minScale is
        /// below the UI scale. A scale of 1.1 picks (1.09, 6, 2, 10): six top places and two on
        /// each side of the player.
        /// </summary>
        private static readonly (float minScale, int displayedTop, int displayedAround, int displayedNoPlayer)[] AvailableLengths = 
        {
            (0f, 8, 2, 10),
            (1.04f, 7, 2, 10),
            (1.09f, 6, 2, 10),
            (1.14f, 5, 2, 8),
            (1.19f, 5, 1, 8)
        };
        private int _displayedTop = 5;
        private int _displayedAround = 1;
        private int _displayedNoPlayer = 8;
        
        protected override IEnumerable<IUIBlock> GenerateBlocks()
        {
            // This can throw on a null page; ShouldBeVisible returns false in that case.
            var data = World.Only<UIMRankedSelector>().Page;

            var displayed = GetAllScores(data);
            // With no scores, nothing is yielded at all, not even the container, so the Block.End
            // calls below stay balanced.
            if (displayed.Count == 0) yield break;
            
            yield return new BGenericContainer("padding", Vector4.zero, "spacing", 0);

            var lastDisplayedPlace = 0;
            foreach (var score in displayed)
            {
                // A place that doesn't follow the previous one means a gap, so a divider goes in.
                // Since lastDisplayedPlace starts at 0, the divider also appears above the first
                // row when the list doesn't start at place 1.
                if (score.place != lastDisplayedPlace + 1)
                {
                    yield return Block.Space(2);
                    yield return new BRowDivider();
                    yield return Block.Space(2);
                }

                lastDisplayedPlace = score.place;
                
                yield return new BHighscoreRow(score);
                if (score.yours)
                {
                    yield return new BGenericButton()
                    {
                        Prefab = "BlkHVIconButton",
                        Size = new Vector2(24,24),
                        Icon = "icon_edit",
                        Tooltip = () => Tooltip.With("menus.ranked.change_your_display_name".LS()),
                        MaxIconSize = new Vector2(24, 26),
                        Action = "edit_name"
                    };
                }

                if (score.savefile != null)
                {
                    // "<masked>" marks a run that can't be previewed yet. Its button stays visible
                    // but disabled, with a tooltip saying why.
                    var tappable = score.savefile != "<masked>";
                    var tooltip = tappable ? "menus.run_preview.take_a_look".LS() : "ui.ranked.wait_until_rank_week_ends".LS();
                    yield return new BGenericButton()
                    {
                        Prefab = "BlkHVIconButton",
                        Size = new Vector2(24,24),
                        Icon = "icon_eye",
                        Enabled = tappable,
                        Tooltip = () => Tooltip.With(tooltip),
                        MaxIconSize = new Vector2(24, 26),
                        Action = score
                    };
                }
                
                // Closes the row block that BHighscoreRow opened.
                yield return Block.End();
            }
            
            // Closes the container opened before the loop.
            yield return Block.End();
        }
        
        private List<RankedHighscore> GetAllScores(RankedPage data)
        {
            // PlayerInfo is dereferenced here without a null check, although the line below does
            // check it.
            var playerPlace = data.PlayerInfo.Place;
            var all = new Dictionary<int, RankedHighscore>();
            var topScores = data.SeedInfo.highscores ?? Enumerable.Empty<RankedHighscore>();
            var aroundScores = data.PlayerInfo?.ScoresAround ?? Enumerable.Empty<RankedHighscore>();
            foreach (var s in topScores.Concat(aroundScores))
            {
                // The top list and the around-player list can hold the same place; keying by place
                // keeps one entry, and the around-player version wins.
                all[s.place] = s;
            }

            return all.Values.Where(rh => FilterPlace(rh.place, playerPlace)).OrderBy(s => s.place).ToList();
        }

        private void FigureLengthsOut()
        {
            var uiScale = UserConfiguration.SettingKinds.UIScale.Grab(World);
            
            var (_, top, around, _) = AvailableLengths
                .Last(al => al.minScale < uiScale);
            _displayedTop = top;
            _displayedAround = around;
        }
        
        private bool FilterPlace(int place, int? playerPlace)
        {
            // With no player place there is no second section, so the top list gets the longer
            // _displayedNoPlayer count.
            var expectedMaximumTop = playerPlace == null ? _displayedNoPlayer : _displayedTop;
            if (place <= expectedMaximumTop) return true;
            if (playerPlace == null) return false;
            // Keeps places within _displayedAround of the player, on both sides. Player at 40 with
            // around = 2 keeps places 38 to 42.
            if (Math.Abs(playerPlace.Value - place) <= _displayedAround) return true;

            return false;
        }

        protected override bool ShouldBeVisible()
        {
            var data = World.Only<UIMRankedSelector>().Page;
            return data != null && (data.SeedInfo?.highscores != null || data.PlayerInfo?.ScoresAround != null);
        }
        
        protected override void React(object action)
        {
            if (action is RankedHighscore score)
            {
                if (score.savefile == null) return;
                DownloadAndPreviewSavefile(score);
            } else if (action is string act && act == "edit_name")
            {
                HVChangeNameDialog.Spawn(ViewSystem);
            }
        }

        /// <summary>
        /// async void: the rethrow in the catch can't be awaited by any caller. On success the
        /// blocker is not discarded here; its whenDismissed returns false, so it is not dismissed.
        /// </summary>
        private async void DownloadAndPreviewSavefile(RankedHighscore score)
        {
            var blocker = HVModalBlocker.Spawn(ViewSystem, Services.Get<CanvasService>().Layer(CanvasLayer.Messages),
               new HVModalBlocker.Settings
               {
                   dimming = 0.9f,
                   blockHover = true,
                   dismissalEvents = HVModalBlocker.EventTypes.All,
                   whenDismissed = _ =>  false
               });

            try
            {
                var data = World.Only<UIMRankedSelector>().Page;
                var api = Services.Get<APIService>();
                Debug.Log("Downloading savefile...");
                var path = await api.DownloadSavefileToTempDirectory(score.savefile, score.score.ToString());
                Debug.Log($"Loading from '{path}'...");
                // previewMode and the week breadcrumb go to the loader as options.
                World.Only<SavingLoading>().LoadFrom(path, new Dictionary<string, object>
                {
                    {"previewMode", true},
                    {"breadcrumbs", new List<string> {"modes/ranked", data.SeedInfo.week.ToString()}}
                });
            }
            catch (Exception e)
            {
                blocker.Discard();
                Debug.LogError(e);
                throw;
            }
        }
    }
}
