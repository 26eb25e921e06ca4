namespace Meve.Worlds.UI.Events {

	using System;
	using UnityEngine;

	/// <summary>
	/// Modifier keys held with an event; the numbers are the engine's EventModifiers, so the two
	/// convert by a cast.
	/// </summary>
	[Flags]
	public enum KeyModifiers {
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
		Command = 8,
		All = Shift | Control | Alt | Command,
	}

	public static class KeyModifiersExtensions {
		/// <summary>
		/// True when exactly these modifier keys are held: Are(Shift) is false while Shift and
		/// Control are both down.
		/// </summary>
		public static bool Are(this KeyModifiers held, KeyModifiers expected) => (held & KeyModifiers.All) == (expected & KeyModifiers.All);
	}

	/// <summary>
	/// Something the player did, delivered by the UI system to handlers until one consumes it. It
	/// carries the pointer position and the modifier keys held at the time.
	/// </summary>
	public abstract class UIEvent {
		public Vector2 Position { get; set; }
		public KeyModifiers Modifiers { get; set; }

		public bool WithoutModifiers => Modifiers.Are(KeyModifiers.None);

		public override string ToString() => $"{GetType().Name}@{Position}";
	}
}
