namespace Meve.Worlds.UI.Events {

	using System.Collections.Generic;

	/// <summary>
	/// An event of the pointer: it carries the handlers that were under the pointer.
	/// </summary>
	public abstract class UIMouseEvent : UIEvent {
		public IReadOnlyList<IUIAware> InteractionStack { get; set; }
		public UISystem UISystem { get; set; }
	}

	/// <summary>
	/// Asks the handlers under the pointer which of them is pointed at (and so hovered).
	/// </summary>
	public class UIEPointTo : UIMouseEvent {
		/// <summary>Set by a handler to name another handler as the one pointed at.</summary>
		public IUIAware OverrideResponder { get; set; }
	}

	public class UIEMouseScroll : UIMouseEvent {
		public float Delta { get; set; }
	}

	/// <summary>
	/// An event of one mouse button: 0 is the left, 1 the right, 2 the middle button.
	/// </summary>
	public abstract class UIMouseButtonEvent : UIMouseEvent {
		public int Button { get; set; }

		public bool IsLeft => Button == 0;
		public bool IsRight => Button == 1;
		public bool IsMiddle => Button == 2;

		public override string ToString() => $"{GetType().Name}({Button})@{Position}";
	}

	public class UIEMouseDown : UIMouseButtonEvent {
	}

	public class UIEMouseUp : UIMouseButtonEvent {
	}
}
