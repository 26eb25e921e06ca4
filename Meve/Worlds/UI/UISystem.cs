namespace Meve.Worlds.UI {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Models;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Extensions;
	using Meve.Worlds.UI.Extensions.Drags;
	using Meve.Worlds.UI.Extensions.Gamepads;
	using Meve.Worlds.UI.Extensions.Hovers;
	using Meve.Worlds.UI.Sources;
	using UnityEngine;

	/// <summary>
	/// A scene's user interface. From the engine's frame loop it takes the keyboard, the mouse and
	/// the gamepads and delivers what happened as UI events. Its elements do the rest: handler sources
	/// (IHandlerSource) offer the handlers for an event, asked in the order of their contexts;
	/// UI extensions (IUIExtension) watch and steer each delivery, and are asked last as handlers;
	/// Dragging, Hovering and the gamepad elements keep their state from frame to frame. An event
	/// goes to the handlers in order until one returns a result that stops it (Handled or
	/// NotHandledPreventFurther).
	/// </summary>
	public class UISystem : Model {
		private readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		// Keys whose press was eaten (UIEKeyDown.EatPaired): their held and up events are not delivered.
		private readonly HashSet<KeyCode> _eaten = new HashSet<KeyCode>();
		private UIFrameDriver _driver;
		private Vector2? _lastPointer;
		private IReadOnlyList<IUIAware> _mouseStack = Array.Empty<IUIAware>();

		/// <summary>The handlers under the pointer in this frame, the front-most first.</summary>
		public IReadOnlyList<IUIAware> MouseInteractionStack => _mouseStack;

		public Vector2 PointerPosition => Input.mousePosition;

		/// <summary>The keys down, as the key events delivered so far tell.</summary>
		public IReadOnlyCollection<KeyCode> HeldKeys => _held;

		public override bool ShouldBePersisted() => false;

		protected override void OnInitialize() {
			_driver = new GameObject(nameof(UISystem)).AddComponent<UIFrameDriver>();
			_driver.System = this;
		}

		protected override void OnDiscard() {
			if (_driver != null)
				UnityEngine.Object.Destroy(_driver.gameObject);
			_driver = null;
		}

		/// <summary>
		/// Asks the pointer afresh what it points at, without waiting for the next frame.
		/// </summary>
		public void ForceHoverRefresh() {
			if (WasDiscarded)
				return;
			_mouseStack = HandlersUnderPointer();
			TryGetElement<Hovering>()?.Refresh(false);
		}

		#region Frames

		/// <summary>
		/// One frame of input, run in the engine's Update: held keys, mouse buttons and wheel,
		/// gamepad sticks and axes, the drag in progress, and the hover. Keys going down and up
		/// come through HandleEvent.
		/// </summary>
		internal void RunFrame() {
			if (WasDiscarded)
				return;
			var pointer = PointerPosition;
			var pointerMoved = _lastPointer != pointer;
			_lastPointer = pointer;
			_mouseStack = HandlersUnderPointer();

			DeliverHeldKeys();
			ReadMouse(pointer);
			foreach (var pad in Elements<GamepadSupport>())
				pad.ReadPads();
			if (pointerMoved)
				TryGetElement<Dragging>()?.PointerMovedTo(pointer);
			TryGetElement<Dragging>()?.CheckPending();
			TryGetElement<Hovering>()?.Refresh(pointerMoved);
		}

		public static KeyModifiers CurrentModifiers() {
			var modifiers = KeyModifiers.None;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				modifiers |= KeyModifiers.Shift;
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
				modifiers |= KeyModifiers.Control;
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.AltGr))
				modifiers |= KeyModifiers.Alt;
			if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
				modifiers |= KeyModifiers.Command;
			return modifiers;
		}

		/// <summary>
		/// Takes in one event of the engine's immediate-mode UI (the frame loop hands each to
		/// OnGUI; UI elements may inject synthetic ones): a key going down or up is delivered as
		/// UIEKeyDown/UIEKeyUp, a joystick button's as UIEPadButtonDown/Up (while a gamepad
		/// support element is enabled), and a mouse button's as UIEMouseDown/Up.
		/// </summary>
		public void HandleEvent(UnityEngine.Event e) {
			if (e == null || WasDiscarded || e.keyCode == KeyCode.None)
				return;
			var down = e.type == UnityEngine.EventType.KeyDown;
			if (!down && e.type != UnityEngine.EventType.KeyUp)
				return;
			var key = e.keyCode;
			var position = PointerPosition;
			if (key >= KeyCode.JoystickButton0) {
				if (!Elements<GamepadSupport>().Any(pad => pad.IsEnabled))
					return;
				var button = (key - KeyCode.JoystickButton0) % GamepadSupport.ButtonCount;
				if (down)
					Deliver(new UIEPadButtonDown { Button = button, Position = position });
				else
					Deliver(new UIEPadButtonUp { Button = button, Position = position });
				return;
			}
			if (key >= KeyCode.Mouse0) {
				var button = key - KeyCode.Mouse0;
				var modifiers = CurrentModifiers();
				if (down)
					Deliver(new UIEMouseDown { Button = button, Position = position, Modifiers = modifiers, InteractionStack = _mouseStack, UISystem = this });
				else
					Deliver(new UIEMouseUp { Button = button, Position = position, Modifiers = modifiers, InteractionStack = _mouseStack, UISystem = this });
				return;
			}
			var held = (KeyModifiers)e.modifiers & KeyModifiers.All;
			if (down) {
				// A key already down is not pressed again (the engine repeats held keys).
				if (!_held.Add(key))
					return;
				_eaten.Remove(key);
				var keyDown = new UIEKeyDown { Key = key, Modifiers = held, Position = position };
				Deliver(keyDown);
				if (keyDown.PairedEaten)
					_eaten.Add(key);
			}
			else {
				_held.Remove(key);
				if (!_eaten.Remove(key))
					Deliver(new UIEKeyUp { Key = key, Modifiers = held, Position = position });
			}
		}

		private void DeliverHeldKeys() {
			if (_held.Count == 0)
				return;
			var modifiers = CurrentModifiers();
			foreach (var key in _held.ToArray())
				if (!_eaten.Contains(key))
					Deliver(new UIEKeyHeld { Key = key, Modifiers = modifiers, Position = PointerPosition });
		}

		private void ReadMouse(Vector2 pointer) {
			var modifiers = CurrentModifiers();
			for (var button = 0; button < 3; button++) {
				if (Input.GetMouseButtonDown(button))
					Deliver(new UIEMouseDown { Button = button, Position = pointer, Modifiers = modifiers, InteractionStack = _mouseStack, UISystem = this });
				if (Input.GetMouseButtonUp(button))
					Deliver(new UIEMouseUp { Button = button, Position = pointer, Modifiers = modifiers, InteractionStack = _mouseStack, UISystem = this });
			}
			var scroll = Input.mouseScrollDelta.y;
			if (scroll != 0f)
				Deliver(new UIEMouseScroll { Delta = scroll, Position = pointer, Modifiers = modifiers, InteractionStack = _mouseStack, UISystem = this });
		}

		private IReadOnlyList<IUIAware> HandlersUnderPointer() {
			var position = PointerPosition;
			return Elements<RaycastHandlerSource>()
				.SelectMany(source => source.HandlersAt(position))
				.Where(IsAlive)
				.Distinct()
				.ToArray();
		}

		#endregion

		#region Delivery

		/// <summary>
		/// Delivers an event to the handlers the sources offer, in order, until one stops it.
		/// </summary>
		public UIEventDelivery Deliver(UIEvent evt) => Deliver(evt, HandlersFor(evt));

		/// <summary>
		/// Delivers an event to the given handlers, in order, with the extensions watching.
		/// </summary>
		public UIEventDelivery Deliver(UIEvent evt, IEnumerable<IUIAware> handlers) {
			var delivery = new UIEventDelivery(evt);
			var extensions = Elements<IUIExtension>().ToArray();
			foreach (var extension in extensions) {
				var before = Ask(() => extension.BeforeDelivery(evt));
				if (before.StopsDelivery()) {
					delivery.Result = before;
					return After(extensions, delivery);
				}
			}

			var asked = new HashSet<IUIAware>(ReferenceEqualityComparer.Instance);
			foreach (var handler in handlers.ToArray()) {
				if (!IsAlive(handler) || !asked.Add(handler))
					continue;
				var result = UIResult.Ignored;
				foreach (var extension in extensions) {
					result = Ask(() => extension.BeforeHandlingBy(handler, evt));
					if (result != UIResult.Ignored)
						break;
				}
				// An extension's word against a key's handler keeps that handler out: the key goes on to the others.
				if (evt is UIKeyEvent && result == UIResult.NotHandledPreventFurther)
					continue;
				if (result == UIResult.Ignored)
					result = Ask(() => handler.Handle(evt));
				foreach (var extension in extensions) {
					var after = Ask(() => extension.AfterHandlingBy(handler, evt));
					if (after != UIResult.Ignored)
						result = after;
				}
				delivery.Add(handler, result);
				if (result.StopsDelivery()) {
					delivery.Result = result;
					return After(extensions, delivery);
				}
			}
			delivery.Result = delivery.WasHandled ? UIResult.HandledButDontStop : UIResult.Ignored;
			return After(extensions, delivery);
		}

		/// <summary>
		/// The handlers for an event: the sources' offers, by context, then in the order the
		/// sources were added; last the extensions, in the order they were added.
		/// </summary>
		public IReadOnlyList<IUIAware> HandlersFor(UIEvent evt) {
			return Elements<IHandlerSource>()
				.OrderBy(source => source.Context)
				.SelectMany(source => source.ProvideHandlers(evt) ?? Enumerable.Empty<IUIAware>())
				.Concat(Elements<IUIExtension>())
				.ToArray();
		}

		private static UIEventDelivery After(IEnumerable<IUIExtension> extensions, UIEventDelivery delivery) {
			foreach (var extension in extensions) {
				try {
					delivery = extension.AfterDelivery(delivery) ?? delivery;
				}
				catch (Exception e) {
					Debug.LogException(e);
				}
			}
			return delivery;
		}

		// A failing handler is logged, as the engine logs a failing callback, and counts as having
		// ignored the event.
		private static UIResult Ask(Func<UIResult> question) {
			try {
				return question();
			}
			catch (Exception e) {
				Debug.LogException(e);
				return UIResult.Ignored;
			}
		}

		/// <summary>
		/// A handler that is a destroyed engine object is gone and gets no more events.
		/// </summary>
		internal static bool IsAlive(IUIAware handler) =>
			handler != null && !(handler is UnityEngine.Object unityObject && unityObject == null);

		#endregion
	}

	/// <summary>
	/// Runs the UI system's frame from the engine's frame loop, and hands it the engine's
	/// immediate-mode UI events.
	/// </summary>
	public class UIFrameDriver : MonoBehaviour {
		internal UISystem System { get; set; }

		private void Update() {
			System?.RunFrame();
		}

		private void OnGUI() {
			System?.HandleEvent(UnityEngine.Event.current);
		}
	}
}
