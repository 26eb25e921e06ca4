/*
 * Adds a tab contents panel whose inner block list follows the selected tab of an ITabData.
 * Options set its sizes, its reference, a refresh listener and whether inner actions bubble up.
 */
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Comboboxes
{
    public class BTabContents : IUIBlock
    {
        private ITabData _tabData;
        private BlockOptions _options;

        public BTabContents(ITabData tabData, params object[] options)
        {
            _tabData = tabData;
            _options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkHVTabContents>(prefabName: null);

            _options.ApplySizes(blk.layout);
            _options.IfSet<object>("reference", (object s) => blk.ReferenceId = s);
            _options.IfSet<Action<HVBlockList>>("onRefresh", (a) => blk.OnRefresh(a));
            _options.IfSet<bool>("bubbleUpActions", (bool bup) => blk.BubbleUpActions= bup);
            // The options are applied first because Setup builds the first tab immediately. An
            // onRefresh listener or bubbleUpActions value set later would miss that first build.
            blk.Setup(_tabData, list);
            list.Add(this, blk);
        }
    }
}
