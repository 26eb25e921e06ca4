namespace Meve.Worlds.Scenes {

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Meve.BuiltinServices;
	using Meve.Worlds.Models;
	using Meve.Worlds.Persistence;
	using Meve.Worlds.Services;
	using Meve.Worlds.UI;
	using Meve.Worlds.Views;
	using Newtonsoft.Json.Linq;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	/// <summary>
	/// The MonoBehaviour at the root of a scene. It makes the scene's world and built-in services
	/// (the world, its event system, the view system, the camera and the PNG recorder),
	/// then calls the scene's overrides in order: OnEarlyInit; the configuration (from Launch, else
	/// CreateDefaultConfiguration; from the save when restoring, after OnFixupSaveData) and
	/// OnConfigure; OnCreateServices; SetupUI; then OnMakeNewWorld for a new world, or
	/// OnBeforeRestore, the saved models and OnAfterRestore for a saved one. It waits until the
	/// models those return are finished (discarded), calls OnFinishUp and waits for its models the
	/// same way; setup has then finished, and OnEndFrame runs at the end of every frame.
	/// </summary>
	public abstract class SceneRoot : MonoBehaviour {

		/// <summary>
		/// What Launch or LoadFrom hands to the root of the scene it loads.
		/// </summary>
		private class Handover {
			public string sceneName;
			public object configuration;
			public TextReader restoreFrom;
			public Func<Exception, bool> rescue;
			public Dictionary<string, object> extraConfig;
		}

		private static Handover s_next;
		private static SceneRoot s_current;

		/// <summary>
		/// Extra settings passed to LoadFrom, or null.
		/// </summary>
		protected Dictionary<string, object> _extraConfig;

		/// <summary>
		/// The save this scene restores from, or null for a new world.
		/// </summary>
		protected TextReader _restoreFrom;

		private Func<Exception, bool> _rescue;
		private object _launchConfiguration;
		private Persister _persister;
		private JObject _saveData;

		public World World { get; private set; }
		public ServiceRegistry Services => World?.Services;
		public bool RestoringFromSavedData => _restoreFrom != null;

		/// <summary>
		/// True once every setup step has run and the models they wait for have finished; a step
		/// that throws leaves it false.
		/// </summary>
		public bool SetupFinishedWithNoErrors { get; private set; }

		#region Scene changes

		/// <summary>
		/// Loads the scene; its root gets the configuration (or makes its default one).
		/// </summary>
		public static void Launch(string sceneName, object config = null) {
			s_next = new Handover { sceneName = sceneName, configuration = config };
			SceneManager.LoadScene(sceneName);
		}

		/// <summary>
		/// Loads the scene and restores its world from the save. When the restore fails, rescue
		/// gets the exception; it returns true when it has dealt with it (e.g. by loading another
		/// save), otherwise the exception is logged.
		/// </summary>
		public static void LoadFrom(string sceneName, TextReader reader, Func<Exception, bool> rescue = null, Dictionary<string, object> extra = null) {
			s_next = new Handover {
				sceneName = sceneName,
				restoreFrom = reader ?? throw new ArgumentNullException(nameof(reader)),
				rescue = rescue,
				extraConfig = extra,
			};
			SceneManager.LoadScene(sceneName);
		}

		/// <summary>
		/// The root of the current scene if it is a T, else null.
		/// </summary>
		public static T GetCurrentRoot<T>() where T : SceneRoot => s_current as T;

		/// <summary>
		/// Writes the scene's configuration and every persisted model of its world.
		/// </summary>
		public void SaveTo(TextWriter writer) {
			Persister.SaveWorld(World, SavedConfiguration, writer);
		}

		#endregion

		#region Overrides

		protected virtual void OnEarlyInit() { }

		protected virtual void OnCreateServices() { }

		/// <summary>
		/// The scene's user interface, added to the world; null for none.
		/// </summary>
		protected virtual UISystem SetupUI() => null;

		protected virtual IEnumerable<IModel> OnMakeNewWorld() => Enumerable.Empty<IModel>();

		/// <summary>
		/// Gets the parsed save before anything is read from it; returns the data to restore.
		/// </summary>
		protected virtual JObject OnFixupSaveData(JObject saveData) => saveData;

		protected virtual void OnBeforeRestore() { }

		protected virtual IEnumerable<IModel> OnAfterRestore() => Enumerable.Empty<IModel>();

		/// <summary>
		/// Reads and writes the scene's saves; by default it knows the types of the scene's
		/// assembly and of the framework's.
		/// </summary>
		protected virtual Persister CreatePersister() {
			var settings = new Persister.Settings();
			settings.knownTypeAssemblies.Add(GetType().Assembly);
			if (typeof(World).Assembly != GetType().Assembly)
				settings.knownTypeAssemblies.Add(typeof(World).Assembly);
			return new Persister(settings);
		}

		protected virtual IEnumerable<IModel> OnFinishUp() => Enumerable.Empty<IModel>();

		protected virtual void OnEndFrame() { }

		/// <summary>
		/// Sets the configuration from the one passed to Launch (null when none was), then calls
		/// OnConfigure.
		/// </summary>
		private protected abstract void TakeConfiguration(object launched);

		/// <summary>
		/// Sets the configuration from a save (CreateDefaultConfiguration when it holds none), then
		/// calls OnConfigure.
		/// </summary>
		private protected abstract void ReadConfiguration(Persister persister, JObject saveData);

		private protected abstract object SavedConfiguration { get; }

		#endregion

		#region Setup

		private void Awake() {
			s_current = this;
			var handover = s_next;
			if (handover != null && handover.sceneName == gameObject.scene.name) {
				s_next = null;
				_launchConfiguration = handover.configuration;
				_restoreFrom = handover.restoreFrom;
				_rescue = handover.rescue;
				_extraConfig = handover.extraConfig;
			}
			World = new World(new ServiceRegistry());
			// New views go under the view system's object, a child of the root.
			var views = new GameObject(nameof(ViewSystem));
			views.transform.SetParent(transform, false);
			Services.Register(views.AddComponent<ViewSystem>());
			Services.Register(gameObject.AddComponent<CameraService>());
			Services.Register(gameObject.AddComponent<PNGRecordingService>());
		}

		private IEnumerator Start() {
			OnEarlyInit();
			if (RestoringFromSavedData) {
				if (!Attempt(ReadSave))
					yield break;
			}
			else {
				TakeConfiguration(_launchConfiguration);
			}
			OnCreateServices();
			var ui = SetupUI();
			if (ui != null)
				World.Add(ui);

			List<IModel> awaited = null;
			if (RestoringFromSavedData) {
				if (!Attempt(() => awaited = RestoreWorld()))
					yield break;
			}
			else {
				// Enumerated here: the scene's override may be an iterator.
				awaited = OnMakeNewWorld()?.ToList();
			}
			yield return WaitUntilFinished(awaited);

			yield return WaitUntilFinished(OnFinishUp()?.ToList());
			SetupFinishedWithNoErrors = true;

			while (true) {
				yield return new WaitForEndOfFrame();
				try {
					OnEndFrame();
				}
				catch (Exception e) {
					Debug.LogException(e, this);
				}
			}
		}

		private void OnDestroy() {
			if (s_current == this)
				s_current = null;
		}

		/// <summary>
		/// Runs a step of the restore; a failure goes to the rescue, else to the log.
		/// </summary>
		private bool Attempt(Action step) {
			try {
				step();
				return true;
			}
			catch (Exception e) {
				if (_rescue == null || !_rescue(e))
					Debug.LogException(e, this);
				return false;
			}
		}

		private Persister Persister => _persister ??= CreatePersister();

		private void ReadSave() {
			_saveData = OnFixupSaveData(Persister.ReadDocument(_restoreFrom));
			ReadConfiguration(Persister, _saveData);
		}

		private List<IModel> RestoreWorld() {
			OnBeforeRestore();
			Persister.RestoreWorld(World, _saveData);
			return OnAfterRestore()?.ToList();
		}

		/// <summary>
		/// Models that a setup step waits for are finished when they have been discarded.
		/// </summary>
		private static IEnumerator WaitUntilFinished(List<IModel> models) {
			if (models == null)
				yield break;
			while (models.Any(m => m != null && !m.WasDiscarded))
				yield return null;
		}

		#endregion
	}

	/// <summary>
	/// A scene root with a configuration of type T.
	/// </summary>
	public abstract class SceneRoot<T> : SceneRoot where T : class {
		public T Configuration { get; private set; }

		protected abstract T CreateDefaultConfiguration();

		/// <summary>
		/// Runs once the configuration is set, for a new world and for a restored one.
		/// </summary>
		protected virtual void OnConfigure() { }

		private protected override void TakeConfiguration(object launched) {
			if (launched == null)
				Configuration = CreateDefaultConfiguration();
			else
				Configuration = launched as T
					?? throw new ArgumentException($"{GetType().Name} takes a {typeof(T).Name} as its configuration, not a {launched.GetType().Name}.");
			OnConfigure();
		}

		private protected override void ReadConfiguration(Persister persister, JObject saveData) {
			Configuration = persister.ReadConfiguration<T>(saveData) ?? CreateDefaultConfiguration();
			OnConfigure();
		}

		private protected override object SavedConfiguration => Configuration;
	}
}
