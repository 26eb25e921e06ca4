/*
 * Adds an "action.log" entry to a bug report archive, with one tag-stripped, long-form line for
 * each command recorded by the world's single CommandIssuer. BugEncountered does nothing.
 */
using System;
using System.IO;
using System.IO.Compression;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;
using Slipways.Main.Scripts.Consoles;

namespace Slipways.General.Bugs {
	[Transient]
	public class BugActions : Model, IBugAware {
		public void BugEncountered(BugCatcher.CaughtError bug) {
		}

		public void AugmentBugReport(BugCatcher.CaughtError bug, ZipArchive reportFile) {
			var formatter = Services.Get<DebugFormattingService>();
			using var recentEvents = reportFile.CreateEntry("action.log").Open();
			using var writer = new StreamWriter(recentEvents, System.Text.Encoding.UTF8);
			foreach (var e in World.Only<CommandIssuer>().RecordedCommands) {
				// If a command fails to format, it gets an error line instead, so one bad entry
				// does not abort the rest of the log.
				try {
					var text = RichText.StripTags(formatter.FormatObjectLong(e));
					writer.WriteLine(text);
				} catch (Exception ex) {
					writer.WriteLine($"Failed writing a {e.GetType()}: {ex.Message}");
				}
			}
		}
	}
}
