/*
 * Declares what other code may use on a model: its World and ServiceRegistry, lifecycle flags,
 * custom data, and event triggering on top of IEventSource. It also covers child elements looked
 * up by type, and lists or single values reached through relations.
 */
namespace Meve.Worlds.Models {

	using System.Collections.Generic;
	using Meve.Worlds.CustomDatas;
	using Meve.Worlds.Events;
	using Meve.Worlds.Relations;
	using Meve.Worlds.Services;

	/// <summary>
	/// What the rest of the game sees of a model; Model is its one implementation.
	/// </summary>
	public partial interface IModel : IEventSource, IListenerOwner {
		World World { get; }
		ServiceRegistry Services { get; }
		ModelState ModelState { get; }
		bool IsInitialized { get; }
		bool IsFullyInitialized { get; }
		bool WasDiscarded { get; }
		CustomDataStore CustomData { get; }

		void Discard();
		void Trigger<T>(Event<T> evt, T data = default);
		void TriggerChange();

		/// <summary>
		/// Adding requires an IModel, but the lookups below only require a class, so an element can
		/// be asked for by an interface or base type it implements.
		/// </summary>
		T AddElement<T>(T element) where T : IModel;
		T Element<T>() where T : class;
		T TryGetElement<T>() where T : class;
		bool HasElement<T>() where T : class;
		IEnumerable<T> Elements<T>() where T : class;

		RelatedList<T> RelatedList<T>(RelationTo<T> relation);
		RelatedValue<T> RelatedValue<T>(RelationTo<T> relation);
	}
}
