/*
 * Declares a component identified by an untyped reference id object.
 */
namespace Slipways.General.UI.BlockLists
{
    public interface IFindableComponent
    {
        object ReferenceId { get; }
    }
}
