namespace Meve.Worlds.UI.Extensions {

	using System.Collections.Generic;
	using Meve.Worlds.UI.Events;

	/// <summary>
	/// An element of the UI system that offers the handlers for an event, in the order they are
	/// to be asked; its context places it among the other sources.
	/// </summary>
	public interface IHandlerSource {
		UIContext Context { get; }
		IEnumerable<IUIAware> ProvideHandlers(UIEvent evt);
	}
}
