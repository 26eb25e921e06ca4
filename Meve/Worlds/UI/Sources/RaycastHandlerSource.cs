namespace Meve.Worlds.UI.Sources {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Extensions;
	using UnityEngine;

	/// <summary>
	/// Offers the handlers under the pointer, the front-most first: for a pointer event those it
	/// carries, for any other event those at its position. The layer is the mask of layers a ray
	/// hits (-1: all); the stand-in casts no rays, so it changes nothing.
	/// </summary>
	public class RaycastHandlerSource : Element<UISystem>, IHandlerSource {
		public UIContext Context { get; }

		public RaycastHandlerSource(UIContext context, int layer = -1) {
			Context = context;
		}

		public IEnumerable<IUIAware> ProvideHandlers(UIEvent evt) {
			if (evt is UIMouseEvent mouseEvent && mouseEvent.InteractionStack != null)
				return mouseEvent.InteractionStack;
			return HandlersAt(evt.Position);
		}

		/// <summary>
		/// The handlers hit by a ray from the screen point. The engine stand-in has no mouse and
		/// casts no rays, so nothing is ever under the pointer.
		/// </summary>
		public IEnumerable<IUIAware> HandlersAt(Vector2 screenPosition) => Enumerable.Empty<IUIAware>();
	}
}
