/*
 * Adds a plain divider row to a block list, using the "BlkTableRowDivider" prefab unless a
 * "prefab" option names a different one.
 */
using Slipways.General.UI.BlockLists.Blocks;
using Meve.Worlds.Views;

namespace Slipways.General.UI.BlockLists.Blocks {

	public class BRowDivider : IUIBlock
	{
		BlockOptions _opts;
		
		public BRowDivider(params object[] opts)
		{
			_opts = new BlockOptions(opts);
		}
		
		public void AddTo(HVBlockList list)
		{
			var blk = Block.SpawnUI<BlkDumb>(_opts.GetOr("prefab", "BlkTableRowDivider"));
			list.Add(this, blk);
		}
	}
	
}
