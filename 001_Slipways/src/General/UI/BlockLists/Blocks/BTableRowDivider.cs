/*
 * Spawns a plain table-row divider block and appends it to the list.
 */
namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BTableRowDivider : IUIBlock
	{
		public void AddTo(HVBlockList list)
		{
			var b = Block.SpawnUI<BlkDumb>("BlkTableRowDivider");
			list.Add(this, b);
		}
	}
}
