namespace Meve.Worlds.UI.Extensions.Drags {

	using System;
	using UnityEngine;

	/// <summary>
	/// A drag from its press to its end. It is pending until its conditions hold (the button held
	/// for a time, the pointer moved or the button released) and begun from then on; the handler
	/// gets the drag's events.
	/// </summary>
	public class DragInProgress {
		/// <summary>The mouse button driving the drag, or null for a gamepad drag.</summary>
		public int? Button { get; internal set; }
		/// <summary>The gamepad button driving the drag, or null for a mouse drag.</summary>
		public int? PadButton { get; internal set; }
		public IUIAware Handler { get; internal set; }
		public Vector2 StartPosition { get; internal set; }
		public Vector2 CurrentPosition { get; internal set; }
		internal float StartTime { get; set; }
		public bool HasBegun { get; internal set; }

		internal Func<object> Factory { get; set; }
		internal bool OnlyAfterModifier { get; set; }
		internal float? OnlyAfterDistance { get; set; }
		/// <summary>Ends with a second press of its button rather than with the release.</summary>
		internal bool RequireGesture { get; set; }
		internal bool ReturnToStart { get; set; }

		public override string ToString() =>
			$"Drag of {Handler?.ToString() ?? "(not made yet)"} by {(Button != null ? $"mouse button {Button}" : $"pad button {PadButton}")} at {CurrentPosition}";
	}
}
