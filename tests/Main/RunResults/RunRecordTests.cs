/*
 * Round-trips RunRecord through files in the system temp folder: a saved run must load with its
 * fields and derived flags, and a missing or malformed file must load as null rather than
 * throwing. Each test uses its own file name and deletes the file at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Slipways.Main.Gamelogs;
using Slipways.Main.RunResults;
using Xunit;

namespace Tests.Main.RunResults
{
    public class RunRecordTests
    {
        /// <summary>
        /// A GUID in the name keeps tests from sharing a file.
        /// </summary>
        private static string TempPath() => Path.Combine(Path.GetTempPath(), "runrecord-" + Guid.NewGuid().ToString("N") + ".json");

        [Fact]
        public void ASavedRunLoadsWithItsScoreStarsAndOutcome()
        {
            var path = TempPath();
            var run = new RunRecord
            {
                mode = "standard", outcome = "win", score = 5300, stars = 3, difficulty = 2,
                completedOnUTC = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc), log = new List<GameLogEntry>(),
            };

            run.SaveToDisk(path);
            var loaded = RunRecord.LoadFrom(path);

            // WasWon follows from outcome "win"; UsedMods is false for a record that sets nothing
            // about mods.
            Assert.True(loaded.WasWon);
            Assert.Equal(5300, loaded.score);
            Assert.Equal(3, loaded.stars);
            Assert.Equal(2, loaded.difficulty);
            Assert.False(loaded.UsedMods);
            File.Delete(path);
        }

        [Fact]
        public void ALostRunHasNoStarsAndIsNotWon()
        {
            var path = TempPath();
            // No stars are given, so stars must still be null after loading.
            new RunRecord { mode = "standard", outcome = "loss", score = 900, log = new List<GameLogEntry>() }.SaveToDisk(path);

            var loaded = RunRecord.LoadFrom(path);

            Assert.False(loaded.WasWon);
            Assert.Null(loaded.stars);
            File.Delete(path);
        }

        [Fact]
        public void AMissingOrUnreadableFileLoadsAsNull()
        {
            var path = TempPath();
            // First the file doesn't exist, then it holds malformed JSON; both load as null.
            Assert.Null(RunRecord.LoadFrom(path));
            File.WriteAllText(path, "{ not json");
            Assert.Null(RunRecord.LoadFrom(path));
            File.Delete(path);
        }
    }
}
