/*
 * Declares a UI block that adds itself to an HVBlockList.
 */
namespace Slipways.General.UI.BlockLists
{
    public interface IUIBlock
    {
        void AddTo(HVBlockList list);
    }
}
