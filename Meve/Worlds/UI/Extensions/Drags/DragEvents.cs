namespace Meve.Worlds.UI.Extensions.Drags {

	using Meve.Worlds.UI.Events;
	using UnityEngine;

	/// <summary>
	/// An event of a drag in progress, sent to the dragged handler: Position is where the drag
	/// is now (in screen space).
	/// </summary>
	public abstract class UIEDrag : UIMouseButtonEvent {
	}

	/// <summary>The drag moved from PreviousPosition to Position.</summary>
	public class UIEDraggedTo : UIEDrag {
		public Vector2 PreviousPosition { get; set; }
	}

	/// <summary>The drag ended where it is: the dragged thing is dropped.</summary>
	public class UIEEndDrag : UIEDrag {
	}

	/// <summary>The drag was called off: the dragged thing is not dropped.</summary>
	public class UIECancelDrag : UIEDrag {
	}
}
