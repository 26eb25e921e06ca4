namespace Meve.Worlds.UI {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.UI.Events;

	/// <summary>
	/// How one event went: the handlers it reached in order, what each returned, and the result
	/// of the delivery as a whole.
	/// </summary>
	public class UIEventDelivery {
		private readonly List<(IUIAware handler, UIResult result)> _steps = new List<(IUIAware, UIResult)>();

		public UIEvent Event { get; }
		public UIResult Result { get; set; }

		public UIEventDelivery(UIEvent evt) {
			Event = evt;
		}

		public IReadOnlyList<(IUIAware handler, UIResult result)> Steps => _steps;

		/// <summary>The handler that consumed the event, or null.</summary>
		public IUIAware ConsumedBy => _steps.Where(s => s.result == UIResult.Handled).Select(s => s.handler).FirstOrDefault();

		public bool WasHandled => _steps.Any(s => s.result.WasHandled());

		internal void Add(IUIAware handler, UIResult result) => _steps.Add((handler, result));
	}
}
