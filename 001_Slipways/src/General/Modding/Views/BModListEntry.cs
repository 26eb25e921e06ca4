/*
 * Wraps a mod for a block list and, when added, spawns and fills a headless list-entry view tied
 * to the mod-list admin view.
 */
using Slipways.General.Modding.Mods;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.Modding.Views
{
    public class BModListEntry : IUIBlock
    {
        private UnloadedMod _mod;
        private VModListAdmin _view;

        public BModListEntry(UnloadedMod mod, VModListAdmin adminView)
        {
            _mod = mod;
            _view = adminView;
        }

        public void AddTo(HVBlockList list)
        {
            var view = list.ViewSystem.SpawnHeadless<BlkHVModListEntry>();
            view.SetupFrom(list, _mod, _view);
            list.Add(this, view);
        }
    }
}
