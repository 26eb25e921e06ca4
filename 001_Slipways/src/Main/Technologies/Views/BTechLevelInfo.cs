/*
 * Wraps a TechLevelInfo as a list block: AddTo spawns the info view, passes it the info to label
 * itself, then adds it.
 */
using Slipways.General.UI.BlockLists;

namespace Slipways.Main.Technologies.Views
{
    public class BTechLevelInfo : IUIBlock
    {
        private TechLevelInfo _info;
        
        public BTechLevelInfo(TechLevelInfo info)
        {
            _info = info;
        }

        public void AddTo(HVBlockList list)
        {
            var block = list.ViewSystem.SpawnHeadless<BlkTechLevelInfo>();
            block.SetInfo(_info);
            list.Add(this, block);
        }
    }
}
