namespace Meve.Worlds.UI.Sources {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Extensions;
	using UnityEngine;
	using UnityEngine.EventSystems;

	/// <summary>
	/// Offers the handlers under the pointer, the front-most first: for a pointer event those it
	/// carries, for any other event those at its position. The layer is the mask of layers a ray
	/// hits (-1: all).
	/// </summary>
	public class RaycastHandlerSource : Element<UISystem>, IHandlerSource {
		private readonly int _layer;

		public UIContext Context { get; }

		public RaycastHandlerSource(UIContext context, int layer = -1) {
			Context = context;
			_layer = layer;
		}

		public IEnumerable<IUIAware> ProvideHandlers(UIEvent evt) {
			if (evt is UIMouseEvent mouseEvent && mouseEvent.InteractionStack != null)
				return mouseEvent.InteractionStack;
			return HandlersAt(evt.Position);
		}

		/// <summary>
		/// The handlers hit at the screen point: first what the UI's raycast finds, then what
		/// physics rays from the main camera hit, nearest first; each object on a layer of the
		/// mask gives the handler on it or its nearest parent.
		/// </summary>
		public IEnumerable<IUIAware> HandlersAt(Vector2 screenPosition) {
			var hits = new List<GameObject>();
			var eventSystem = EventSystem.current;
			if (eventSystem != null) {
				var results = new List<RaycastResult>();
				eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = screenPosition }, results);
				hits.AddRange(results.Select(result => result.gameObject));
			}
			var camera = Camera.main;
			if (camera != null)
				hits.AddRange(Physics.RaycastAll(camera.ScreenPointToRay(screenPosition), float.PositiveInfinity, _layer)
					.OrderBy(hit => hit.distance)
					.Select(hit => hit.collider.gameObject));
			return hits
				.Where(hit => hit != null && (_layer & (1 << hit.layer)) != 0)
				.Select(hit => hit.GetComponentInParent<IUIAware>())
				.Where(UISystem.IsAlive)
				.Distinct()
				.ToArray();
		}
	}
}
