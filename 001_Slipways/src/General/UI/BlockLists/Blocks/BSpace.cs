/*
 * Block that inserts a gap of the given size into a block list.
 */
namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BSpace : IUIBlock
	{
		public BSpace(float space)
		{
			_space = space;
		}
		
		public void AddTo(HVBlockList list)
		{
			list.AddSpace(this, _space);
		}

		public float _space;
	}
}
