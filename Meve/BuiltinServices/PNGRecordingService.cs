namespace Meve.BuiltinServices {

	using System;
	using System.Collections;
	using System.IO;
	using Meve.Worlds.Services;
	using Meve.Worlds.UI;
	using Meve.Worlds.UI.Events;
	using Meve.Worlds.UI.Sources;
	using UnityEngine;

	/// <summary>
	/// Records the screen as numbered PNG files, one per frame, into a new folder under
	/// recordings/ in the persistent data folder. The key handler registered with a scene's UI
	/// starts and stops a recording on F12.
	/// </summary>
	public class PNGRecordingService : MonoBehaviourService, IUIAware {
		public const KeyCode RecordKey = KeyCode.F12;

		private Coroutine _recording;

		/// <summary>Lets the scene's UI deliver the record key to this service.</summary>
		public void RegisterKeyHandler(UISystem ui) {
			ui.AddElement(new AlwaysPresentHandlers(UIContext.General, this));
		}

		public UIResult Handle(UIEvent evt) {
			if (!(evt is UIEKeyDown down) || down.Key != RecordKey)
				return UIResult.Ignored;
			if (_recording != null) {
				StopCoroutine(_recording);
				_recording = null;
			}
			else {
				_recording = StartCoroutine(Record());
			}
			return UIResult.Handled;
		}

		private IEnumerator Record() {
			var folder = Path.Combine(Application.persistentDataPath, "recordings", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
			Directory.CreateDirectory(folder);
			Debug.Log($"Recording frames to {folder}.");
			for (var frame = 0; ; frame++) {
				yield return new WaitForEndOfFrame();
				var capture = ScreenCapture.CaptureScreenshotAsTexture();
				File.WriteAllBytes(Path.Combine(folder, $"frame{frame:D5}.png"), capture.EncodeToPNG());
				Destroy(capture);
			}
		}
	}
}
