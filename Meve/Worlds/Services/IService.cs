namespace Meve.Worlds.Services {

	/// <summary>
	/// A service that learns its registry when registered and then initializes.
	/// </summary>
	public interface IService {
		ServiceRegistry Services { get; }
		bool IsInitialized { get; }

		internal void Initialize(ServiceRegistry services);
	}
}
