/*
 * Fills SceneRoot's configuration hooks with no-ops: the launch argument is ignored, nothing is
 * read from a save, and null is saved as the configuration.
 */
namespace Meve.Worlds.Scenes {

	using Meve.Worlds.Persistence;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// A scene root without a configuration.
	/// </summary>
	public abstract class SimpleSceneRoot : SceneRoot {
		private protected override void TakeConfiguration(object launched) { }

		private protected override void ReadConfiguration(Persister persister, JObject saveData) { }

		private protected override object SavedConfiguration => null;
	}
}
