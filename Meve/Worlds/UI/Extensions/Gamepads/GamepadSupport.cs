namespace Meve.Worlds.UI.Extensions.Gamepads {

	using System.Collections.Generic;
	using Meve.Worlds.Elements;
	using Meve.Worlds.UI.Events;
	using UnityEngine;

	/// <summary>
	/// Reads the gamepads' sticks and axes each frame and delivers UIEPadStick for each mapped
	/// stick and UIEPadAxis for each mapped axis while away from rest, from the engine's named
	/// input axes. While it is enabled, the UI system also turns joystick button events into
	/// UIEPadButtonDown/Up.
	/// </summary>
	public class GamepadSupport : Element<UISystem> {
		public const int ButtonCount = 20;
		private const float DeadZone = 0.1f;

		private readonly List<(string x, string y, int pad, int stick, bool invertY)> _sticks = new List<(string, string, int, int, bool)>();
		private readonly List<(string axis, int pad, int number)> _axes = new List<(string, int, int)>();

		public bool IsEnabled { get; private set; } = true;

		/// <summary>
		/// Reads a stick from two axes; invertY turns the engine's downward-positive vertical
		/// axis of analogue sticks the other way, so up is positive.
		/// </summary>
		public void MapStick(string axisX, string axisY, int pad, int stick, bool invertY) {
			_sticks.Add((axisX, axisY, pad, stick, invertY));
		}

		public void MapAxis(string axis, int pad, int number) {
			_axes.Add((axis, pad, number));
		}

		/// <summary>The pad stays in the UI, but nothing of the gamepads is read.</summary>
		public void Disable() {
			IsEnabled = false;
		}

		internal void ReadPads() {
			if (!IsEnabled)
				return;
			var ui = ParentModel;
			foreach (var (x, y, _, stick, invertY) in _sticks) {
				var position = new Vector2(Input.GetAxisRaw(x), Input.GetAxisRaw(y) * (invertY ? -1f : 1f));
				if (position.magnitude > DeadZone)
					ui.Deliver(new UIEPadStick { Stick = stick, StickPosition = position, Position = ui.PointerPosition });
			}
			foreach (var (axis, _, number) in _axes) {
				var value = Input.GetAxisRaw(axis);
				if (Mathf.Abs(value) > DeadZone)
					ui.Deliver(new UIEPadAxis { Axis = number, AxisPosition = value, Position = ui.PointerPosition });
			}
		}
	}
}
