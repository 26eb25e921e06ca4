namespace Meve.Worlds.Views {

	using Meve.Worlds.Events;
	using Meve.Worlds.Models;
	using UnityEngine;

	/// <summary>
	/// What the game sees of any view, headless or bound to a model.
	/// </summary>
	public interface IView : IEventSource {
		Transform transform { get; }
		GameObject gameObject { get; }
		ViewSystem ViewSystem { get; }
		World World { get; }
		IModel GenericTarget { get; }
		ViewState ViewState { get; }
		bool WasDestroyed { get; }

		void Discard(bool animated = true);
		void DiscardIfNeeded();
	}
}
