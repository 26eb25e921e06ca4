/*
 * A UI block that spawns a headless run-list view, fills it from the given data source and adds
 * both to a block list.
 */
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;

namespace Slipways.Main.RunResults.RunViewing
{
	public class BRunList : IUIBlock
	{
		private RunDataSource _data;

		public BRunList(RunDataSource data)
		{
			_data = data;
		}

		public void AddTo(HVBlockList list)
		{
			var headlessView = list.ViewSystem.SpawnHeadless<BlkHVRunList>(null, null);
			headlessView.ReadFrom(_data);
			list.Add(this, headlessView);
		}
	}
}
