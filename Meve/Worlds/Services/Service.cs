/*
 * A base for services that get their registry through IService.Initialize, which stores it, runs
 * the OnInitialize hook and only then sets IsInitialized. Events the service raises or listens to
 * go through the registry's EventSystem.
 */
namespace Meve.Worlds.Services {

	using System;
	using Meve.Worlds.Events;

	/// <summary>
	/// A plain service: initialized when registered, a source and owner of events.
	/// </summary>
	public abstract class Service : IService, IEventSource, IListenerOwner {
		public ServiceRegistry Services { get; private set; }
		public bool IsInitialized { get; private set; }
		public string ID => GetType().Name;

		public virtual void OnInitialize() { }

		void IService.Initialize(ServiceRegistry services) {
			Services = services;
			OnInitialize();
			IsInitialized = true;
		}

		/// <summary>
		/// Triggering before Initialize, or with no EventSystem available, does nothing, whereas
		/// ListenTo calls Get and needs Services to be set already.
		/// </summary>
		public void Trigger<T>(Event<T> evt, T data) => Services?.GetIfAvailable<EventSystem>()?.Trigger(this, evt, data);

		public IEventListener ListenTo<T>(Event<T> evt, Action<T> handler, IListenerOwner owner = null)
			=> Services.Get<EventSystem>().ListenTo(this, evt, owner, handler);

		public IEventListener ListenTo<T>(Event<T> evt, Action handler, IListenerOwner owner = null)
			=> Services.Get<EventSystem>().ListenTo(this, evt, owner, handler);
	}
}
