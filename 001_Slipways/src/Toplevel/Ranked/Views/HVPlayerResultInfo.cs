/*
 * Shows the player's own result for the selected ranked week. It also moves the seed selection
 * panel inside this view. The content depends on the page in UIMRankedSelector and is rebuilt on
 * each change. It shows a "no score" note, a late unconfirmed score, and the player count when the
 * week is archived or the player has an official result.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Toplevel.Preps.Views.Galaxies;
using TMPro;
using UnityEngine;

namespace Slipways.Toplevel.Ranked.Views
{
    [UsesPrefab("Ranked/HVPlayerResultInfo")]
    public class HVPlayerResultInfo : HVBlockBasedInfo
    {
        public static HVPlayerResultInfo Spawn(ViewSystem views, HVBlockBasedInfo.Settings settings)
        {
            var me = views.SpawnHeadless<HVPlayerResultInfo>();
            me.Setup(settings);
            return me;
        }
        
        private void Setup(HVBlockBasedInfo.Settings settings)
        {
            BaseSetup(settings);
            World.Only<UIMRankedSelector>().ListenTo(Model.Events.AfterChanged, ReactToChange, this);
            
            // The existing seed selection view is reparented here as the first child, so it sits
            // above the generated blocks. Passing false keeps its local layout instead of its
            // world position.
            var panel = World.Only<UIMSeedSelection>().View<VSeedSelection>().transform; 
            panel.SetParent(transform, false);
            panel.SetSiblingIndex(0);
        }
        
        private void ReactToChange() => Refresh();
        
        protected override IEnumerable<IUIBlock> GenerateBlocks()
        {
            var data = World.Only<UIMRankedSelector>().Page;
            
            yield return new BWindow(null, "variant", BWindow.Big, "spacing", 0, "padding", new Vector4(18, 8, 18, 8));
            // Without an official result, a centered comment explains that there is no score. The
            // checks below still run.
            if (!data.PlayerInfo.HasOfficialResult)
            {
                yield return Block.Space(1);
                yield return Block.Text("menus.ranked.no_score".LS(), style: TextStyle.LightComment,
                    align: TextAlignmentOptions.Center);
            }

            var unconfirmed = data.PlayerInfo.UnconfirmedResult;
            if (unconfirmed != null)
            {
                // Only an unconfirmed result with status "too_late" is mentioned, and its score is
                // passed into the localized text. Other statuses add nothing.
                if (unconfirmed.status == "too_late")
                {
                    yield return Block.Text("menus.ranked.personal_score_info".LS(unconfirmed.score), style: TextStyle.LightComment,
                        align: TextAlignmentOptions.Center);
                }
            }

            // The player count appears when the viewed week is not the current one, or when the
            // player already has an official result. For example, viewing the current week with no
            // official result hides it.
            var triggerSeedCount = data.SeedInfo.current != data.SeedInfo.week || data.PlayerInfo.OfficialResult != null;
            if (data.SeedInfo.playerCount != null && triggerSeedCount)
            {
                yield return Block.Text("ui.ranked.player_counts".LS(data.SeedInfo.playerCount), style: TextStyle.LightComment,
                    align: TextAlignmentOptions.Center);
            }

            // A fixed space ends the window content.
            yield return Block.Space(11);
        }
        
        protected override bool ShouldBeVisible()
        {
            // PlayerInfo and SeedInfo are read from the page in GenerateBlocks. Visibility only
            // requires that a page exists.
            return World.Only<UIMRankedSelector>().Page != null;
        }
    }
}
