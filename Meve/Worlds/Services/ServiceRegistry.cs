namespace Meve.Worlds.Services {

	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A scene's services, found by their type or by any type they derive from or implement.
	/// </summary>
	public class ServiceRegistry {
		private readonly List<object> _services = new List<object>();

		/// <summary>
		/// Adds a service and initializes it. A main service answers lookups before the ones
		/// registered earlier; any other answers only for types nothing earlier provides.
		/// </summary>
		public T Register<T>(T service, bool isMain = true) where T : class {
			if (isMain)
				_services.Insert(0, service);
			else
				_services.Add(service);
			if (service is IService s)
				s.Initialize(this);
			return service;
		}

		/// <summary>
		/// Takes out every service of the type and registers the given one in their place.
		/// </summary>
		public T Replace<T>(T service) where T : class {
			_services.RemoveAll(existing => existing is T);
			return Register(service);
		}

		public T Get<T>() where T : class {
			return GetIfAvailable<T>()
				?? throw new InvalidOperationException($"No service of type {typeof(T).Name} is registered.");
		}

		public T GetIfAvailable<T>() where T : class => _services.OfType<T>().FirstOrDefault();
	}
}
