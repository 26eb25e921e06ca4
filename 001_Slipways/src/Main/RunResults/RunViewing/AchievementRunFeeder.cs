/*
 * Scans the saved run files for one game mode on a background task and feeds them to every
 * achievement that is based on scanning runs. First each achievement is offered every filename and
 * says whether it wants that file. Then only the wanted files are loaded, and each record is fed
 * to all of those achievements. The model discards itself on the first realtime tick after the
 * task has cleared _feeding.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Achievements;
using Slipways.Main.RunResults.RunViewing.Filtering;
using Slipways.General.Timing;
using Slipways.Main.RunResults.RunViewing.Filtering.Impls;
using UnityEngine;

namespace Slipways.Main.RunResults.RunViewing
{
	[Transient]
	public class AchievementRunFeeder : Model, IRealtimeDependent
	{
		private string _mode;
		/// <summary>
		/// Written by the worker task and read by RealtimePassed from another thread, hence
		/// volatile.
		/// </summary>
		private volatile bool _feeding;

		public AchievementRunFeeder(string mode)
		{
			_mode = mode;
		}

		public void StartFeeding()
		{
			_feeding = true;
			var targetAchievements = World.Only<AchievementList>()
				.Achievements.Where(a => a.IsRunScanningBased).ToArray();

			Task.Run(() =>
			{
				try
				{
					string[] runPaths;

					try
					{
						runPaths = Directory.GetFiles(RunFilename.PathForMode(_mode));
					}
					catch (DirectoryNotFoundException)
					{
						// A mode that has no run folder yet is treated as having no runs, so the
						// scan simply ends.
						runPaths = new string[0];
					}

					var runFiles = runPaths.Select(RunFilename.FromPath).ToArray();
					// A set, so a file wanted by several achievements is loaded only once.
					var filesToScan = new HashSet<RunFilename>();

					foreach (var runFile in runFiles)
					{
						foreach (var achievement in targetAchievements)
						{
							if (achievement.FeedRunFilename(runFile))
							{
								filesToScan.Add(runFile);
							}
						}
	
						// Stops the worker early once the model has been discarded.
						if (WasDiscarded) return;
					}

					foreach (var runFile in filesToScan)
					{
						var record = RunRecord.LoadFrom(runFile.ToPath());

						if (record == null || record.UsedMods) continue;	// Non-mainline records shouldn't be included.

						foreach (var achievement in targetAchievements)
						{
							achievement.FeedRun(record);
						}
	
						if (WasDiscarded) return;
					}
				}
				catch (System.Exception ex)
				{
					Debug.LogWarning("Problem when scanning runs.");
					Debug.LogWarning(ex);
				}
				finally
				{
					// Runs on every exit, including the early returns and the exception path, so
					// RealtimePassed can then discard the model.
					_feeding = false;
				}
			});
		}

		public void RealtimePassed(float dt)
		{
			if (!_feeding)
			{
				Discard();
			}
		}
	}
}
