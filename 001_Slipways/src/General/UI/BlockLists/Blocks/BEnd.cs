/*
 * End marker block that closes the innermost container opened earlier.
 */
namespace Slipways.General.UI.BlockLists.Blocks;

public class BEnd : IUIBlock
{
	public void AddTo(HVBlockList list)
	{
		list.EscapeUp();
	}
}
