/*
 * Holds one ranked run's result, built from a Python dictionary by From and stored as JSON under
 * the persistent data path. SaveToDisk picks the file from the status. A confirmed result goes to
 * the official file and removes the unconfirmed file and the week's final save; any other status
 * goes to the unconfirmed file. Load reads a file back and keeps it only if the Python
 * RankedStorage check in IsValid accepts it. It returns null for missing, invalid or unreadable
 * files. Saving and loading both run under the shared s_resultsLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Extensions;
using Meve.Files;
using Meve.Worlds.Services;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.Platforms;
using Slipways.Main.Persistence;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Persistent;
using UnityEngine;

namespace Slipways.Toplevel.Ranked {
	[Serializable]
	public class GameResult {
		public const string StatusPending = "pending";
		public const string StatusConfirmed = "confirmed";
		public const string StatusRejected = "rejected";
		public const string StatusSavefileRequested = "savefile_requested";
		public const string StatusTooLate = "too_late";

		public const string TypeUnconfirmed = "unconfirmed";
		public const string TypeOfficial = "official";

		[JsonPropertyAttribute] public string mode;

		[JsonPropertyAttribute] public int? week;
		[JsonPropertyAttribute] public int difficulty;
		[JsonPropertyAttribute] public string seed;
		[JsonPropertyAttribute] public int score;

		[JsonPropertyAttribute] public string playerID;
		[JsonPropertyAttribute] public string gameID;
		[JsonPropertyAttribute] public string status;
		[JsonPropertyAttribute] public int? rank;

		private GameResult() {
		}

		public static GameResult From(IDictionary<object, object> dict) {
			return ScriptHelpers.FillFieldsFromPythonDict(new GameResult(), dict, true);
		}

		/// <summary>
		/// True for pending results and for any status that begins with the savefile_requested
		/// prefix, so suffixed variants of that status also count.
		/// </summary>
		public bool ShouldBeSubmitted() {
			return status == StatusPending || status.StartsWith(StatusSavefileRequested);
		}

		public bool IsValid() {
			// Builds a JSON-style object literal from the fields and evaluates
			// RankedStorage().is_valid on it through the scripting engine. Strings go through
			// JsonConvert.ToString, so they arrive quoted and escaped. For week 12, difficulty 2
			// and score 900, the command reads
			// RankedStorage().is_valid({"week":12,"difficulty":2,"score":900,...}, "<gameID>").
			var select = new[] {
				("week", week.ToString()),
				("difficulty", difficulty.ToString()),
				("score", score.ToString()),
				("playerID", JsonConvert.ToString(playerID)),
				("seed", JsonConvert.ToString(seed)),
				("mode", JsonConvert.ToString(mode))
			}.Select((ValueTuple<string, string> d) => "\"" + d.Item1 + "\":" + d.Item2);
			string constraintDict = "{" + select.JoinToString(",") + "}";
			string pythonVer = "RankedStorage().is_valid(" + constraintDict + ", " + JsonConvert.ToString(gameID) + ")";

			return (bool) G.Scripting.RunCommand(pythonVer);
		}

		public void SaveToDisk() {
			lock (s_resultsLock) {
				string path = DeterminePath();
				string serialized = PersistenceHelpers.GetPersister().Serialize(this);
				SafeFiles.WriteToFile(path, serialized);
				// The official file supersedes the unconfirmed one, so both the unconfirmed file
				// and the final save for this week and difficulty are deleted.
				if (status == StatusConfirmed) {
					// clear up those we no longer need!
					SafeFiles.Delete(PathFor("ranked", $"{week}-{difficulty}-{TypeUnconfirmed}"));
					SafeFiles.Delete(GetFinalSavePath());
				}
			}
		}

		public static GameResult LoadForRanked(int week, int difficulty, string type) {
			return Load(PathFor("ranked", $"{week}-{difficulty}-{type}"));
		}

		private static GameResult? Load(string path) {
			lock (s_resultsLock) {
				if (!SafeFiles.FileExists(path)) {
					return null;
				}

				try {
					// An invalid result makes the reader return null, so the caller sees it the
					// same way as a missing file.
					GameResult gameResult = SafeFiles.ReadWith(path, reader => {
						var gr = PersistenceHelpers.GetPersister().LoadCustomData<GameResult>(reader);
						if (!gr.IsValid()) {
							Debug.LogWarning("Result saved at " + path + " was invalid.");
							return null;
						}
						return gr;
					});
					return gameResult;
				} catch (Exception ex) {
					Debug.LogWarning("Could not read game result at " + path + ": " + ex.Message + ".");
					Debug.LogWarning(ex.Message + "\n" + ex.StackTrace);
					return null;
				}
			}
		}

		public static object s_resultsLock = new object();


		private string DeterminePath() {
			if (mode == "ranked") {
				string type = status == StatusConfirmed ? TypeOfficial : TypeUnconfirmed;
				return PathFor("ranked", $"{week}-{difficulty}-{type}");
			}

			throw new ArgumentException("Other modes unsupported for now.");
		}

		public string GetFinalSavePath() {
			return SavingLoading.PathForSaveName($"ranked/results/week-{week}-{difficulty}-final-save");
		}

		/// <summary>
		/// For example PathFor("ranked", "12-2-official") gives &lt;persistent data
		/// path&gt;/saves/ranked/results/result-12-2-official.json.
		/// </summary>
		public static string PathFor(string mode, string extraIdentifier) {
			return Path.Combine(PlatformDependent.PersistentDataPath, "saves/" + mode + "/results/result-" + extraIdentifier + ".json");
		}
	}
}
