/*
 * Talks to the ranked-play web API to fetch weekly seeds, places and nearby scores, download
 * savefiles, and submit results and name changes. Each request is built by a send helper as a
 * UnityWebRequest carrying the host, the build number and a 15-second timeout. The helper runs the
 * request as a coroutine on this component and completes a TaskCompletionSource, so callers simply
 * await a Task. HTTP failures reach the caller as a NetworkException whose key selects a localized
 * message. Identity values live in small files under the persistent data path and are cached in
 * fields.
 */
using Meve.Worlds.Services;
using UnityEngine;
using System;
using System.Threading.Tasks;
using Meve.Extensions;
using System.IO;
using Slipways.General.Platforms;
using UnityEngine.Networking;
using System.Collections.Generic;
using Slipways.General.Features;
using Slipways.Toplevel.Persistent;
using System.IO.Compression;
using System.Linq;
using Slipways.General.Localizations;
using Slipways.Toplevel.Governing;
using Slipways.General.UserConfiguration;
using System.Text;
using Slipways.General.Integrations;
using Meve.Worlds.Scenes;
using Slipways.General.Builds;

namespace Slipways.Toplevel.Ranked.API
{
	public class RankedPlaceInfo
	{
		[Newtonsoft.Json.JsonProperty]
		public int place;

		[Newtonsoft.Json.JsonProperty]
		public int? toBeat;
	}

	public class ScoresAroundInfo
	{
		[Newtonsoft.Json.JsonProperty]
		public int place;

		[Newtonsoft.Json.JsonProperty]
		public List<RankedHighscore> results;
	}

	public class RankedHighscore
	{
		[Newtonsoft.Json.JsonProperty]
		public int place;

		[Newtonsoft.Json.JsonProperty]
		public int score;

		[Newtonsoft.Json.JsonProperty]
		public string name;

		[Newtonsoft.Json.JsonProperty]
		public string savefile;

		[Newtonsoft.Json.JsonProperty]
		public bool yours;
	}

	public class NameChangeRequest
	{
		[Newtonsoft.Json.JsonProperty]
		public string playerId;

		[Newtonsoft.Json.JsonProperty]
		public string newName;
	}

	public class APIErrorInfo
	{
		[Newtonsoft.Json.JsonProperty]
		public string error;

		[Newtonsoft.Json.JsonProperty]
		public string key;
	}

	public class APIService : MonoBehaviourService
	{
		/// <summary>
		/// Maps difficulty names to the numbers used in API routes; an unknown name makes
		/// DifficultyToNumber throw KeyNotFoundException.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, int> DifficultyMap = new Dictionary<string, int>
		{
			["forgiving"] = 0,
			["reasonable"] = 1,
			["challenging"] = 2,
			["tough"] = 3,
			["tough_plus"] = 4,
		};

		/// <summary>
		/// Relative to the persistent data path; each file holds one plain-text value.
		/// </summary>
		public const string PlayerIDFilePath = "saves/player_id";
		public const string ModderIDFilePath = "saves/modder_id";
		public const string PlayerKeyFilePath = "saves/player_key";
		public const string PlayerNameFilePath = "saves/player_name";

		/// <summary>
		/// Cached after the first read so each file is read once per instance; the name is not
		/// cached.
		/// </summary>
		private string _playerID;
		private string _playerKey;
		private string _modderID;

		internal static APIService Setup(ServiceRegistry services)
		{
			// An instance already present in the scene is reused; otherwise a new GameObject
			// carries the component.
			var serviceInstance = UnityEngine.Object.FindObjectOfType<APIService>();
			if (serviceInstance == null)
			{
				serviceInstance = new UnityEngine.GameObject().AddComponent<APIService>();
			}
			services.Register(serviceInstance, false);
			return serviceInstance;
		}

		public override void OnInitialize()
		{
			// Keeps the service's GameObject alive across scene loads so running request
			// coroutines and cached ids survive.
			DontDestroyOnLoad(gameObject);
		}

		internal async Task<SeedInfo> LoadActiveRankedWeek(string difficulty)
		{
			var diffNum = DifficultyToNumber(difficulty);
			// For example, "tough" maps to 3 and requests /ranked/v2/current-seed/3.
			return await FetchObjectFromAPI<SeedInfo>($"/ranked/v2/current-seed/{diffNum}");
		}

		internal async Task<SeedInfo> LoadRankedWeek(int week, string difficulty)
		{
			var diffNum = DifficultyToNumber(difficulty);
			return await FetchObjectFromAPI<SeedInfo>($"/ranked/v2/seed/{week}/{diffNum}");
		}

		internal async Task<string> DownloadSavefileToTempDirectory(string savefileId, string fileTag)
		{
			var tempPath = PlatformDependent.TempPath;
			// The file name combines the id and the tag, so the same savefile fetched under
			// another tag is stored separately.
			var fileSafeTag = $"{savefileId}-{fileTag}";
			var filePath = Path.Combine(tempPath, fileSafeTag);

			// turn out it's already existing
			if (File.Exists(filePath))
			{
				return filePath;
			}

			var data = await GetFileFromAPI($"/ranked/v2/download-savefile/{savefileId}");

			// The download may return a packed file, and if so we need to unpack first
			if (data[0] == 'P' && data[1] == 'K')
			{
				UnityEngine.Debug.Log("Unzipping packed stream...");
				using var zippedStream = new MemoryStream(data);
				var archive = new ZipArchive(zippedStream);
				// Only the first archive entry is used, and an archive with no entries is
				// rejected.
				var firstEntry = archive.Entries.FirstOrDefault();
				if (firstEntry is null)
				{
					throw new InvalidOperationException("The downloaded savefile is incorrectly packed.");
				}
				using var rawStreamFromArchive = firstEntry.Open();
				using var slurpedDataIntoMemory = new MemoryStream();
				rawStreamFromArchive.CopyTo(slurpedDataIntoMemory);
				data = slurpedDataIntoMemory.ToArray();
			}

			// The temp directory may not exist yet, so it is created before writing.
			Directory.CreateDirectory(tempPath);
			File.WriteAllBytes(filePath, data);

			return filePath;
		}

		internal async Task<RankedPlaceInfo> LoadPlaceInfo(SeedInfo seed, int score)
		{
			// Unlike the seed routes, this route takes the difficulty straight from the seed info
			// without mapping it through DifficultyMap.
			return await FetchObjectFromAPI<RankedPlaceInfo>($"/ranked/v2/place/{seed.week}/{seed.difficulty}/{score}");
		}

		internal async Task<ScoresAroundInfo> LoadScoresAround(SeedInfo seed, int score)
		{
			return await FetchObjectFromAPI<ScoresAroundInfo>($"/ranked/v2/scores-around/{seed.week}/{seed.difficulty}/{score}/{GetPlayerID()}");
		}

		/// <summary>
		/// Fire-and-forget wrapper: any failure, including a non-ranked result, is logged as a
		/// warning and not rethrown.
		/// </summary>
		public async void TrySubmittingRankedResult(GameResult result)
		{
			try
			{
				await SubmitRankedResult(result);
				UnityEngine.Debug.Log("Ranked result submitted successfully.");
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogWarning($"Wasn't able to send ranked result: {ex.Message}.");
			}
		}

		/// <summary>
		/// Walks the result's status step by step. A "pending" status sends the basic data and
		/// stores the server's reply as the new status. If that reply, or an earlier stored status,
		/// starts with "savefile_requested", the savefile is uploaded in the same call. The status
		/// is saved to disk after each step, so a result stopped at either step can be submitted
		/// again later from that point.
		/// </summary>
		internal async Task SubmitRankedResult(GameResult result)
		{
			if (result.mode != "ranked")
			{
				throw new InvalidOperationException("Only ranked game results can be submitted.");
			}

			if (!result.ShouldBeSubmitted())
			{
				return;
			}

			if (result.status == "pending")
			{
				await SubmitBasicInformation(result);
			}

			if (result.status.StartsWith("savefile_requested"))
			{
				await SubmitSavefile(result);
			}
		}

		internal async Task SubmitBasicInformation(GameResult result)
		{
			UnityEngine.Debug.Log($"Sending ranked save information, {result.week}:{result.difficulty}...");
			var status = await PostToAPI("/ranked/v2/submit", result);
			result.status = status;
			result.SaveToDisk();
		}

		internal async Task SubmitSavefile(GameResult result)
		{
			UnityEngine.Debug.Log($"Sending ranked savefile, {result.week}:{result.difficulty}...");
			// The upload code is the second colon-separated part of the status, as in
			// "savefile_requested:<code>".
			var uploadCode = result.status.Split(':')[1];
			var filePath = result.GetFinalSavePath();
			// The route carries the player key, and the file is zipped before upload.
			var status = await PostZippedFilesystemFileToAPI($"/ranked/v2/upload-savefile/{uploadCode}/{GetPlayerKey()}", filePath);
			result.status = status;
			result.SaveToDisk();
		}

		internal async Task ChangePlayerName(string newName)
		{
			// Empty names and a name equal to the stored one cause no request.
			if (string.IsNullOrEmpty(newName))
			{
				return;
			}

			if (newName == GetPlayerName())
			{
				return;
			}

			UnityEngine.Debug.Log("Changing name on the server...");
			await PostToAPI("/ranked/v2/change-player-name", new NameChangeRequest
			{
				playerId = GetPlayerID(),
				newName = newName,
			});
			// The local name file is written only after the POST succeeds; a failed request throws
			// before this line, so the old name stays.
			File.WriteAllText(Path.Combine(PlatformDependent.PersistentDataPath, PlayerNameFilePath), newName, Encoding.UTF8);
		}

		/// <summary>
		/// "player" is the confusingly mislabeled word for what should be "savefile"
		/// </summary>
		public string GetPlayerID()
		{
			// Loaded lazily and cached; if the file doesn't exist on first use, a new GUID is
			// generated and saved.
			this._playerID = this._playerID ?? GetPlayerData(PlayerIDFilePath, autocreateUID: true);
			return this._playerID;
		}

		public string GetModderID()
		{
			this._modderID = this._modderID ?? GetPlayerData(ModderIDFilePath, autocreateUID: true);
			return this._modderID;
		}

		/// <summary>
		/// "player" is the confusingly mislabeled word for what should be "savefile"
		/// </summary>
		public string GetPlayerKey()
		{
			this._playerKey = this._playerKey ?? GetPlayerData(PlayerKeyFilePath, autocreateUID: true);
			return this._playerKey;
		}

		public string GetPlayerName()
		{
			// Not cached and not auto-created, so this returns null until a name has been saved.
			return GetPlayerData(PlayerNameFilePath, autocreateUID: false);
		}

		public string GetDefaultPlayerName()
		{
			// The store integration's user name is preferred; if there is no integration, or it
			// reports null, the operating system user name is used.
			var storeIntegration = Services.GetIfAvailable<IStoreIntegration>();
			if (storeIntegration != null)
			{
				var name = storeIntegration.GetUserName();
				if (name != null)
				{
					return name;
				}
			}

			return Environment.UserName;
		}

		private string GetPlayerData(string filename, bool autocreateUID = false)
		{
			var path = Path.Combine(PlatformDependent.PersistentDataPath, filename);
			if (File.Exists(path))
			{
				return File.ReadAllText(path, Encoding.UTF8);
			}

			// Auto-created ids are GUID strings written to the file, so later runs read the same
			// value.
			if (autocreateUID)
			{
				var uuid = System.Guid.NewGuid().ToString();
				File.WriteAllText(path, uuid);
				return uuid;
			}

			return null;
		}

		public int DifficultyToNumber(string diff)
		{
			return DifficultyMap[diff];
		}

		private async Task<T> FetchObjectFromAPI<T>(string path)
		{
			var rawData = await GetFromAPI(path);
			// Parse errors are not caught here and surface to whoever awaits the task.
			return PersistenceHelpers.GetPersister().Parse<T>(rawData);
		}

		private Task<string> GetFromAPI(string path)
		{
			// The coroutine completes the TaskCompletionSource. Errors while building the request
			// are put into the task instead of being thrown, so callers see every failure on
			// await.
			TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

			try
			{
				var uwr = UnityWebRequest.Get(CompleteURL(path));
				uwr.timeout = 15;
				StartCoroutine(CoHTTPWithUnity(uwr, tcs, (req) =>
				{
					return req.downloadHandler.text;
				}));
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}

			return tcs.Task;
		}

		private Task<string> PostToAPI(string path, object dataToJsonify)
		{
			TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

			try
			{
				// The body is the persister's JSON serialization, sent as UTF-8 with a JSON
				// content type.
				var jsonString = PersistenceHelpers.GetPersister().Serialize(dataToJsonify);
				UnityWebRequest uwr = new UnityWebRequest(CompleteURL(path), "POST");
				uwr.uploadHandler = new UploadHandlerRaw(UTF8Encoding.UTF8.GetBytes(jsonString));
				uwr.downloadHandler = new DownloadHandlerBuffer();
				uwr.SetRequestHeader("Content-Type", "application/json");
				uwr.timeout = 15;
				StartCoroutine(CoHTTPWithUnity(uwr, tcs, (req) =>
				{
					return req.downloadHandler.text;
				}));
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}

			return tcs.Task;
		}

		private Task<byte[]> GetFileFromAPI(string path)
		{
			TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();

			try
			{
				var uwr = UnityWebRequest.Get(CompleteURL(path));
				uwr.timeout = 15;
				StartCoroutine(CoHTTPWithUnity(uwr, tcs, (req) =>
				{
					return req.downloadHandler.data;
				}));
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}

			return tcs.Task;
		}

		private Task<string> PostZippedFilesystemFileToAPI(string path, string filePath)
		{
			// The file is packed into an in-memory zip with one entry named "zipped". The archive
			// must be disposed before ToArray so that its central directory gets written.
			using var zippedStream = new MemoryStream();

			// Let's compress uploaded files now to save bandwidth
			using (var archive = new ZipArchive(zippedStream, ZipArchiveMode.Create))
			{
				archive.CreateEntryFromFile(filePath, "zipped", System.IO.Compression.CompressionLevel.Optimal);
			}

			zippedStream.Flush();
			var data = zippedStream.ToArray();
			return PostFileToAPI(path, data);
		}

		private Task<string> PostFilesystemFileToAPI(string path, string filePath)
		{
			var data = File.ReadAllBytes(filePath);
			return PostFileToAPI(path, data);
		}

		private Task<string> PostFileToAPI(string path, byte[] contents)
		{
			TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

			try
			{
				UnityWebRequest uwr = new UnityWebRequest(CompleteURL(path), "POST");
				uwr.uploadHandler = new UploadHandlerRaw(contents);
				uwr.downloadHandler = new DownloadHandlerBuffer();
				uwr.SetRequestHeader("Content-Type", "application/octet-stream");
				uwr.timeout = 15;
				StartCoroutine(CoHTTPWithUnity(uwr, tcs, (req) =>
				{
					return req.downloadHandler.text;
				}));
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}

			return tcs.Task;
		}

		private string CompleteURL(string apiPath)
		{
			// Without a configured host no request is made, and the default NetworkException
			// reaches the caller's task through the helpers' catch blocks.
			if (FeatureFlags.APIHost is null)
			{
				throw NetworkException.Default();
			}

			// For example, the path /ranked/v2/seed/5/2 becomes the host followed by
			// "/ranked/v2/seed/5/2?b=" and the build number.
			string queryParams = "?" + APIQueryParams().JoinToString("&");

			return FeatureFlags.APIHost + apiPath + queryParams;
		}

		private IEnumerable<string> APIQueryParams()
		{
			yield return $"b={VersionString.BuildNumber}";

			// This extra parameter is added only in the editor, and only when a value is
			// configured.
			if (FeatureFlags.InEditor && FeatureFlags.APISecretKnock != null)
			{
				yield return "secret=" + FeatureFlags.APISecretKnock;
			}
		}

		private System.Collections.IEnumerator CoHTTPWithUnity<T>(UnityWebRequest uwr, TaskCompletionSource<T> tcs, Func<UnityWebRequest, T> dataExtractor)
		{
			yield return uwr.SendWebRequest();

			if (uwr.result != UnityWebRequest.Result.Success)
			{
				// HTTP errors whose body looks like JSON are parsed into APIErrorInfo, so the
				// server's key and message travel in the exception. Other bodies and transport
				// failures get the default unable_to_connect key.
				if (uwr.responseCode >= 400)
				{
					string text = uwr.downloadHandler.text;
					if (text.StartsWith("{"))
					{
						var errorInfo = PersistenceHelpers.GetPersister().Parse<APIErrorInfo>(text);
						tcs.SetException(new NetworkException(errorInfo));
					}
					else
					{
						tcs.SetException(NetworkException.Default());
					}

					// Only the scheme, host and path are logged; the query string is left out.
					UnityEngine.Debug.LogWarning($"Error when contacting {uwr.uri?.GetLeftPart(UriPartial.Path)}, got status code: {uwr.responseCode}.");
				}
				else
				{
					tcs.SetException(NetworkException.Default());

					UnityEngine.Debug.LogWarning($"Error when contacting {uwr.uri?.GetLeftPart(UriPartial.Path)}, Unity result: {uwr.result}.");
				}
			}
			else
			{
				// On success, the caller's extractor decides whether the reply is returned as text
				// or as raw bytes.
				tcs.SetResult(dataExtractor(uwr));
			}
		}
	}

	public class NetworkException : Exception
	{
		/// <summary>
		/// The key selects a localized message; the fallback is the server's own error text, and it
		/// is null when the exception is built from a key alone.
		/// </summary>
		public string ErrorKey { get; }
		public string FallbackMessage { get; }

		public NetworkException(APIErrorInfo errorInfo)
		{
			this.ErrorKey = errorInfo.key;
			this.FallbackMessage = errorInfo.error;
		}

		public NetworkException(string key)
		{
			this.ErrorKey = key;
			this.FallbackMessage = null;
		}

		public static NetworkException Default()
		{
			return new NetworkException("unable_to_connect");
		}

		public string GetLocalizedMessage()
		{
			// Lookup order is the translated ui.network_error entry for the key, then the server's
			// fallback text, then the generic connection message. A key with no translation but
			// with a server message therefore returns the server message.
			var localizationKey = "ui.network_error." + this.ErrorKey;
			if (this.ErrorKey == "unable_to_connect")
			{
				// less helpful
				localizationKey = "menus.ranked.unable_to_connect";
			}

			if (Localization.IsTranslated(localizationKey))
			{
				return Localization.L(localizationKey);
			}

			if (this.FallbackMessage != null)
			{
				return this.FallbackMessage;
			}

			return Localization.L("menus.ranked.unable_to_connect");
		}
	}
}
