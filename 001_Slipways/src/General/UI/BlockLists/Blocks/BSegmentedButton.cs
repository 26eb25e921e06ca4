/*
 * Adds a segmented button block: it spawns the view, runs the caller's setup callback, then binds
 * the action object to the list.
 */
using System;

namespace Slipways.General.UI.BlockLists.Blocks {
	
	public class BSegmentedButton : IUIBlock
	{
		private object _actionObject;
		private Action<BlkHVSegmentedButton> _setup;

		
		public BSegmentedButton(object actionObject, Action<BlkHVSegmentedButton> setup)
		{
			_actionObject = actionObject;
			_setup = setup;
		}
		
		public void AddTo(HVBlockList list)
		{
			var blk = list.ViewSystem.SpawnHeadless<BlkHVSegmentedButton>();
			_setup(blk);
			// SetAction throws on a second call, so the setup callback must not set an action
			// itself.
			blk.SetAction(list, _actionObject);
			list.Add(this, blk);
		}
	}
}
