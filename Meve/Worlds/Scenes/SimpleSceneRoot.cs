namespace Meve.Worlds.Scenes {

	/// <summary>
	/// A scene root without a configuration.
	/// </summary>
	public abstract class SimpleSceneRoot : SceneRoot {
		private protected override void TakeConfiguration(object launched) { }
	}
}
