/*
 * Adds a plain separator block, spawned from the BlkTechLevelSeparator prefab as a bare
 * MonoBehaviour.
 */
using Slipways.General.UI.BlockLists;
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
    public class BTechLevelSeparator : IUIBlock
    {
        public void AddTo(HVBlockList list)
        {
            var go = Block.SpawnUI<MonoBehaviour>("BlkTechLevelSeparator");
            list.Add(this, go);
        }
    }
}
