/*
 * Settings block for a conversation. AddTo spawns a BlkHVConversation for the listed speaker
 * races, scales it uniformly by scale and adds it to the block list.
 */
using UnityEngine;
using Slipways.General.UI.BlockLists;
using System.Collections.Generic;

namespace Slipways.Main.Empires.Races.NewViews {
    public class BConversation : IUIBlock
    {
        public List<Race> speakersPresent;

        public float scale = 1f;

        public void AddTo(HVBlockList list)
        {
            var blk = BlkHVConversation.Spawn(list.ViewSystem, this);
            blk.transform.localScale = Vector3.one * scale;
            list.Add(this, blk);
        }

    }
}
