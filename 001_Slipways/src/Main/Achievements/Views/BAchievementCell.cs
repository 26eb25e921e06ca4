/*
 * UI block for one achievement: when added to a block list, it spawns a cell view for the
 * achievement, runs its Show with the stored filter, and registers the view with the list under
 * this block.
 */
using Meve.Worlds.Models;
using Slipways.General.UI.BlockLists;
using Slipways.Main.RunResults.RunViewing.Filtering;

namespace Slipways.Main.Achievements.Views
{
    public class BAchievementCell : IUIBlock
    {
        private readonly Achievement _achievement;
        private AchievementFilter _filter;
        public BAchievementCell(Achievement achievement, AchievementFilter filter)
        {
            _achievement = achievement;
            _filter = filter;
        }

        public void AddTo(HVBlockList list)
        {
            var v = list.ViewSystem.SpawnView<BlkVAchievementCell>(_achievement);
            v.Show(_filter);
            list.Add(this, v);
        }
    }
}
