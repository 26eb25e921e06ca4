namespace Meve.Worlds.UI.Extensions.Drags {

	using System;
	using Meve.Worlds.Elements;
	using Meve.Worlds.Events;
	using Meve.Worlds.UI.Events;
	using UnityEngine;

	/// <summary>
	/// Drags things with the mouse or a gamepad, one drag at a time. A drag starts pending at a
	/// press; it begins once the button has been held long enough (onlyAfterDistance, in seconds)
	/// and, when asked (onlyAfterModifier), once the pointer has moved or the button is released;
	/// the thing dragged is the handler given or, if none, the one the factory makes when the drag
	/// begins (no handler, or a factory that throws: no drag).
	/// The handler then gets UIEDraggedTo as the drag moves and UIEEndDrag when its button is
	/// released (with requireGesture: pressed again), or UIECancelDrag when it is called off.
	/// </summary>
	public class Dragging : Element<UISystem>, IUIExtension {
		public static class Events {
			public static readonly Event<DragInProgress> DragCancelled = new Event<DragInProgress>("DragCancelled");
		}

		/// <summary>The drag in progress (pending or begun), or null.</summary>
		public DragInProgress Current { get; private set; }

		public DragInProgress InitiateDrag(IUIAware handler = null, UIEMouseDown mdEvent = null, bool onlyAfterModifier = false,
			float? onlyAfterDistance = null, bool requireGesture = false, Func<object> factory = null) {
			if (Current != null || mdEvent == null)
				return null;
			var drag = new DragInProgress {
				Button = mdEvent.Button,
				Handler = handler,
				Factory = factory,
				StartPosition = mdEvent.Position,
				CurrentPosition = mdEvent.Position,
				StartTime = Time.time,
				OnlyAfterModifier = onlyAfterModifier,
				OnlyAfterDistance = onlyAfterDistance,
				RequireGesture = requireGesture,
			};
			Current = drag;
			CheckPending();
			return Current;
		}

		public DragInProgress InitiatePadDrag(IUIAware handler, UIEPadButtonDown evt, Vector2 from, bool returnToStart = false,
			float? onlyAfterDistance = null, bool requireGesture = false, Func<object> factory = null) {
			if (Current != null)
				return null;
			var drag = new DragInProgress {
				PadButton = evt.Button,
				Handler = handler,
				Factory = factory,
				StartPosition = from,
				CurrentPosition = from,
				StartTime = Time.time,
				OnlyAfterDistance = onlyAfterDistance,
				RequireGesture = requireGesture,
				ReturnToStart = returnToStart,
			};
			Current = drag;
			CheckPending();
			return Current;
		}

		/// <summary>
		/// A drag begun at once, as if the button had been pressed at the point (the pointer if
		/// none is given); it ends with the next press of the button.
		/// </summary>
		public DragInProgress InitiateSyntheticDrag(IUIAware handler, int button, Vector2? point = null) {
			if (Current != null)
				return null;
			var at = point ?? ParentModel.PointerPosition;
			Current = new DragInProgress {
				Button = button,
				Handler = handler,
				StartPosition = at,
				CurrentPosition = at,
				RequireGesture = true,
			};
			CheckPending();
			return Current;
		}

		/// <summary>
		/// Moves the drag in progress to a screen position.
		/// </summary>
		public void DragTo(Vector2 screenPosition) {
			var drag = Current;
			if (drag == null)
				return;
			var previous = drag.CurrentPosition;
			drag.CurrentPosition = screenPosition;
			if (!drag.HasBegun) {
				CheckPending();
				return;
			}
			if (previous != screenPosition)
				Send(drag, new UIEDraggedTo { PreviousPosition = previous });
		}

		/// <summary>
		/// Calls off the drag of this handler (of any handler, given null): it gets
		/// UIECancelDrag and DragCancelled is triggered.
		/// </summary>
		public void CancelDrag(IUIAware handler) {
			var drag = Current;
			if (drag == null || handler != null && !ReferenceEquals(drag.Handler, handler))
				return;
			Current = null;
			if (drag.HasBegun)
				Send(drag, new UIECancelDrag());
			if (drag.ReturnToStart)
				drag.CurrentPosition = drag.StartPosition;
			Trigger(Events.DragCancelled, drag);
		}

		private void EndDrag(DragInProgress drag) {
			Current = null;
			// A drag that never began was a click.
			if (drag.HasBegun)
				Send(drag, new UIEEndDrag());
			if (drag.ReturnToStart)
				drag.CurrentPosition = drag.StartPosition;
		}

		internal void PointerMovedTo(Vector2 pointer) {
			if (Current?.Button != null)
				DragTo(pointer);
		}

		/// <summary>
		/// Begins the pending drag once its conditions hold.
		/// </summary>
		internal void CheckPending() {
			var drag = Current;
			if (drag == null || drag.HasBegun)
				return;
			if (drag.OnlyAfterDistance is float holdTime && Time.time - drag.StartTime < holdTime)
				return;
			if (drag.OnlyAfterModifier && drag.CurrentPosition == drag.StartPosition)
				return;
			Begin(drag);
		}

		private void Begin(DragInProgress drag) {
			try {
				if (drag.Handler == null && drag.Factory != null)
					drag.Handler = drag.Factory() as IUIAware;
			} finally {
				if (drag.Handler == null)
					Current = null;
			}
			if (drag.Handler == null)
				return;
			drag.HasBegun = true;
			if (drag.CurrentPosition != drag.StartPosition)
				Send(drag, new UIEDraggedTo { PreviousPosition = drag.StartPosition });
		}

		/// <summary>
		/// Delivers a drag event to the dragged handler alone, with the UI extensions watching.
		/// </summary>
		private void Send(DragInProgress drag, UIEDrag evt) {
			if (!UISystem.IsAlive(drag.Handler))
				return;
			evt.Button = drag.Button ?? 0;
			evt.Position = drag.CurrentPosition;
			evt.Modifiers = UISystem.CurrentModifiers();
			evt.InteractionStack = ParentModel.MouseInteractionStack;
			evt.UISystem = ParentModel;
			ParentModel.Deliver(evt, new[] { drag.Handler });
		}

		#region Watching the buttons

		public UIResult BeforeDelivery(UIEvent evt) {
			var drag = Current;
			if (drag == null)
				return UIResult.Ignored;
			switch (evt) {
				case UIEMouseUp up when drag.Button == up.Button && drag.OnlyAfterModifier && !drag.HasBegun:
					Begin(drag);
					break;
				case UIEMouseUp up when drag.Button == up.Button && !drag.RequireGesture:
				case UIEMouseDown down when drag.Button == down.Button && drag.RequireGesture && drag.HasBegun:
				case UIEPadButtonUp padUp when drag.PadButton == padUp.Button && !drag.RequireGesture:
				case UIEPadButtonDown padDown when drag.PadButton == padDown.Button && drag.RequireGesture:
					EndDrag(drag);
					break;
			}
			return UIResult.Ignored;
		}

		public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt) => UIResult.Ignored;

		public UIResult AfterHandlingBy(IUIAware handler, UIEvent evt) => UIResult.Ignored;

		public UIEventDelivery AfterDelivery(UIEventDelivery delivery) => delivery;

		#endregion
	}
}
