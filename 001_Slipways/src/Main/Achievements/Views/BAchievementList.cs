/*
 * UI block that spawns the headless achievement-list view and registers it with its block list.
 */
using Slipways.General.UI.BlockLists;
using UnityEngine;

namespace Slipways.Main.Achievements.Views
{
    public class BAchievementList : IUIBlock
    {
        public void AddTo(HVBlockList list)
        {
            var v = list.ViewSystem.SpawnHeadless<BlkHVAchievementList>();
            list.Add(this, v);
        }
    }
}
