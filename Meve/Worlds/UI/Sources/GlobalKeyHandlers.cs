namespace Meve.Worlds.UI.Sources {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.Models;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Extensions;
	using UnityEngine;

	/// <summary>
	/// Offers key events to the global key handlers: the models in the world and the live views
	/// that are IGlobalKeyHandler (a headless view while it lives, even when hidden: a console
	/// that hides itself still hears the key that shows it). The newest handler is asked first,
	/// and a handler registered again moves to the front of the line.
	/// </summary>
	public class GlobalKeyHandlers : Element<UISystem>, IHandlerSource {
		private readonly Dictionary<IGlobalKeyHandler, long> _order = new Dictionary<IGlobalKeyHandler, long>(ReferenceEqualityComparer.Instance);
		private long _seen;
		private long _front;

		public UIContext Context => UIContext.General;

		public void Reregister(IGlobalKeyHandler handler) {
			_order[handler] = long.MaxValue / 2 + ++_front;
		}

		public IEnumerable<IUIAware> ProvideHandlers(UIEvent evt) {
			if (!(evt is UIKeyEvent))
				return Enumerable.Empty<IUIAware>();
			var present = World.All<IGlobalKeyHandler>()
				.Where(h => !(h is IModel model && model.WasDiscarded))
				.Concat(Object.FindObjectsOfType<MonoBehaviour>()
					.Where(b => b.isActiveAndEnabled)
					.OfType<IGlobalKeyHandler>())
				.Concat(Services?.GetIfAvailable<Views.ViewSystem>()?.HeadlessViews<IGlobalKeyHandler>() ?? Enumerable.Empty<IGlobalKeyHandler>())
				.Distinct()
				.ToList();
			foreach (var handler in present)
				if (!_order.ContainsKey(handler))
					_order[handler] = ++_seen;
			foreach (var gone in _order.Keys.Except(present).ToArray())
				_order.Remove(gone);
			return present.OrderByDescending(h => _order[h]).ToArray();
		}
	}
}
