/*
 * A block-list entry that, when added, spawns the achievement filter view headless, gives it the
 * outer list and the settings, and registers the view for this block.
 */
using Slipways.General.UI.BlockLists;

namespace Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing
{
    public class BFilteringAchievements : IUIBlock
    {
        public BlkHVFilteringAchievements.Settings _settings;

        public BFilteringAchievements(BlkHVFilteringAchievements.Settings settings)
        {
            _settings = settings;
        }

        public void AddTo(HVBlockList list)
        {
            var f = list.ViewSystem.SpawnHeadless<BlkHVFilteringAchievements>();
            f.Setup(list, _settings);
            list.Add(this, f);
        }
    }
}
