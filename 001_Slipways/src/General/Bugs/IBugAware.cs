/*
 * Models that are told about caught errors and can add their own entries to a bug report's zip
 * archive.
 */
using System.IO.Compression;
using Meve.Worlds.Events;
using Meve.Worlds.Models;

namespace Slipways.General.Bugs
{
	public interface IBugAware : IModel
	{
		void BugEncountered(BugCatcher.CaughtError bug);

		void AugmentBugReport(BugCatcher.CaughtError bug, ZipArchive reportFile);
	}
}
