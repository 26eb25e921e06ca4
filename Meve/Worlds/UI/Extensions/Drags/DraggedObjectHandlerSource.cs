namespace Meve.Worlds.UI.Extensions.Drags {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.UI.Events;

	/// <summary>
	/// Offers the thing being dragged every event while its drag is on (say, a key that changes
	/// or calls off what is dragged), ahead of what lies under the pointer.
	/// </summary>
	public class DraggedObjectHandlerSource : Element<UISystem>, IHandlerSource {
		public UIContext Context => UIContext.General;

		public IEnumerable<IUIAware> ProvideHandlers(UIEvent evt) {
			var drag = ParentModel.TryGetElement<Dragging>()?.Current;
			return drag != null && drag.HasBegun && UISystem.IsAlive(drag.Handler)
				? new[] { drag.Handler }
				: Enumerable.Empty<IUIAware>();
		}
	}
}
