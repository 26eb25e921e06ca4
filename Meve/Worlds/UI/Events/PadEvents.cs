namespace Meve.Worlds.UI.Events {

	using UnityEngine;

	/// <summary>
	/// A gamepad button going down or up; buttons are numbered as the engine's joystick buttons.
	/// </summary>
	public abstract class UIPadButtonEvent : UIEvent {
		public int Button { get; set; }

		public override string ToString() => $"{GetType().Name}({Button})";
	}

	public class UIEPadButtonDown : UIPadButtonEvent {
	}

	public class UIEPadButtonUp : UIPadButtonEvent {
	}

	/// <summary>
	/// A stick (a pair of axes) away from its rest position, once per frame while it is.
	/// </summary>
	public class UIEPadStick : UIEvent {
		public int Stick { get; set; }
		public Vector2 StickPosition { get; set; }

		public override string ToString() => $"{GetType().Name}({Stick}: {StickPosition})";
	}

	/// <summary>
	/// A single axis (such as a trigger) away from its rest position, once per frame while it is.
	/// </summary>
	public class UIEPadAxis : UIEvent {
		public int Axis { get; set; }
		public float AxisPosition { get; set; }

		public override string ToString() => $"{GetType().Name}({Axis}: {AxisPosition})";
	}

	/// <summary>
	/// A step of gamepad navigation: one of the four directions, as a unit vector.
	/// </summary>
	public class UIEPadNavigate : UIEvent {
		/// <summary>The stick the navigation came from.</summary>
		public int Stick { get; set; }
		public Vector2 Direction { get; set; }

		public override string ToString() => $"{GetType().Name}({Direction})";
	}
}
