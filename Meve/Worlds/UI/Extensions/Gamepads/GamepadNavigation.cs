namespace Meve.Worlds.UI.Extensions.Gamepads {

	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.UI.Events;
	using UnityEngine;

	/// <summary>
	/// Turns the given sticks into navigation: a stick pushed past half way in one of the four
	/// directions, and not taken by a handler, delivers a UIEPadNavigate that way, then again
	/// every RepeatSeconds while it stays pushed.
	/// </summary>
	public class GamepadNavigation : Element<UISystem>, IUIExtension {
		public const float Threshold = 0.5f;
		public const float RepeatSeconds = 0.3f;

		private readonly int[] _sticks;
		private Vector2 _lastDirection;
		private float _nextRepeat;
		private int _lastFrame = -1;

		public GamepadNavigation(int[] sticks) {
			_sticks = sticks;
		}

		public UIResult BeforeDelivery(UIEvent evt) => UIResult.Ignored;

		public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt) => UIResult.Ignored;

		public UIResult AfterHandlingBy(IUIAware handler, UIEvent evt) => UIResult.Ignored;

		public UIEventDelivery AfterDelivery(UIEventDelivery delivery) {
			if (!(delivery.Event is UIEPadStick stick) || !_sticks.Contains(stick.Stick) || delivery.WasHandled)
				return delivery;
			var direction = DirectionOf(stick.StickPosition);
			var now = Time.unscaledTime;
			var continued = _lastFrame >= Time.frameCount - 1 && direction == _lastDirection;
			_lastFrame = Time.frameCount;
			_lastDirection = direction;
			if (direction == Vector2.zero || continued && now < _nextRepeat)
				return delivery;
			_nextRepeat = now + RepeatSeconds;
			ParentModel.Deliver(new UIEPadNavigate { Stick = stick.Stick, Direction = direction, Position = stick.Position });
			return delivery;
		}

		private static Vector2 DirectionOf(Vector2 position) {
			if (position.magnitude < Threshold)
				return Vector2.zero;
			if (Mathf.Abs(position.x) >= Mathf.Abs(position.y))
				return position.x > 0 ? Vector2.right : Vector2.left;
			return position.y > 0 ? Vector2.up : Vector2.down;
		}
	}
}
