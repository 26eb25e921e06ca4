using Meve.Worlds.UI;

namespace Slipways.General.Cursors
{
	/// <summary>
	/// A component that sets the cursor to a certain thing when hovered.
	/// Difference from IUIAware .. Cursor: That one requires DomainUI and stops event propagation with EnaguedOn.
	/// This one spawns a cursor and just works. Neat!
	/// </summary>
	public interface ICursorOnHover : IUIAware
	{
		/// <summary>
		/// The cursor shown while hovered.
		/// </summary>
		MouseCursor Cursor { get; }
	}
}
