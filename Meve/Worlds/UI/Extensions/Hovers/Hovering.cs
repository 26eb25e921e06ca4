namespace Meve.Worlds.UI.Extensions.Hovers {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.Events;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Sources;

	/// <summary>
	/// Keeps track of what the pointer hovers. Each frame it delivers a UIEPointTo to the handlers
	/// under the pointer (or to the candidates an ICustomHoverLogic element names in their place)
	/// and to the always-present handlers, by the order of their sources' contexts. The hovered
	/// one is the first that handled it, or that is an IHoverableView not refusing it, unless a
	/// handler named another (OverrideResponder). When the hover moves, HoverChanged goes to the
	/// one left (false) and the one entered (true), and this model triggers AfterChanged.
	/// </summary>
	public class Hovering : Element<UISystem> {
		public static class Events {
			public static readonly Event<bool> HoverChanged = new Event<bool>("HoverChanged");
		}

		private IUIAware _lastPointedTo;

		public IUIAware Hovered { get; private set; }

		public bool IsHovered(IUIAware handler) => handler != null && ReferenceEquals(Hovered, handler);

		/// <summary>Works out the hovered handler again now, for when what is under the pointer changed without it moving.</summary>
		public void ForceRefresh() => Refresh(false);

		internal void Refresh(bool pointerMoved) {
			var ui = ParentModel;
			var stack = ui.MouseInteractionStack;
			IEnumerable<IUIAware> candidates = null;
			foreach (var custom in ui.Elements<ICustomHoverLogic>()) {
				candidates = custom.HoverCandidates(pointerMoved, _lastPointedTo, stack.ToArray());
				if (candidates != null)
					break;
			}
			var pointTo = new UIEPointTo {
				Position = ui.PointerPosition,
				Modifiers = UISystem.CurrentModifiers(),
				InteractionStack = candidates?.ToArray() ?? stack,
				UISystem = ui,
			};
			var delivery = ui.Deliver(pointTo, PointedHandlers(ui, pointTo, pointTo.InteractionStack));
			var pointed = pointTo.OverrideResponder ?? PointedAt(delivery);
			_lastPointedTo = pointed;
			SetHovered(pointed);
		}

		private static IEnumerable<IUIAware> PointedHandlers(UISystem ui, UIEPointTo pointTo, IEnumerable<IUIAware> underPointer) {
			var handlers = new List<IUIAware>();
			var placed = false;
			foreach (var source in ui.Elements<IHandlerSource>().OrderBy(s => s.Context)) {
				if (source is RaycastHandlerSource && !placed) {
					handlers.AddRange(underPointer);
					placed = true;
				}
				else if (source is AlwaysPresentHandlers) {
					handlers.AddRange(source.ProvideHandlers(pointTo));
				}
			}
			if (!placed)
				handlers.AddRange(underPointer);
			return handlers;
		}

		private static IUIAware PointedAt(UIEventDelivery delivery) =>
			delivery.Steps
				.Where(step => step.result.WasHandled()
					|| step.handler is IHoverableView && step.result != UIResult.NotHandledPreventFurther)
				.Select(step => step.handler)
				.FirstOrDefault();

		private void SetHovered(IUIAware hovered) {
			if (!UISystem.IsAlive(hovered))
				hovered = null;
			if (ReferenceEquals(hovered, Hovered))
				return;
			var left = Hovered;
			Hovered = hovered;
			if (left is IEventSource leftSource && UISystem.IsAlive(left))
				World.EventSystem.Trigger(leftSource, Events.HoverChanged, false);
			if (hovered is IEventSource enteredSource)
				World.EventSystem.Trigger(enteredSource, Events.HoverChanged, true);
			TriggerChange();
		}
	}
}
