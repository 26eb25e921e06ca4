/*
 * Adds the labelled wrapper view for one setting to a block list.
 */
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;


namespace Slipways.General.UserConfiguration.Blocks
{
    public class BSettingWrapper : IUIBlock
    {
        public Setting Setting { get; }

        public BSettingWrapper(Setting setting)
        {
            Setting = setting;
        }

        public void AddTo(HVBlockList list)
        {
            var promise = list.ViewSystem.SpawnHeadless<BlkSettingWrapper>(prefabName: "Settings/BlkSettingWrapper");
            promise.Setup(Setting);
            list.Add(this, promise);
            // Drilling into the wrapper's container nests the blocks added after this one inside
            // the wrapper, until a matching Block.End.
            list.DrillDown(promise.container);
        }
    }
}
