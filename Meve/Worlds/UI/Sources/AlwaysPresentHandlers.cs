namespace Meve.Worlds.UI.Sources {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Elements;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Extensions;

	/// <summary>
	/// Offers one handler every event, wherever the pointer is, until discarded.
	/// </summary>
	public class AlwaysPresentHandlers : Element<UISystem>, IHandlerSource {
		private readonly IUIAware _owner;

		public UIContext Context { get; }

		public AlwaysPresentHandlers(UIContext context, IUIAware owner) {
			Context = context;
			_owner = owner;
		}

		public IEnumerable<IUIAware> ProvideHandlers(UIEvent evt) =>
			UISystem.IsAlive(_owner) ? new[] { _owner } : Enumerable.Empty<IUIAware>();
	}
}
