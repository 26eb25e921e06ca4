/*
 * Checks that RunFilename reads a run's outcome, score, difficulty and flags from its file name,
 * the mode from its folder, and the optional mission or ranked suffix, and that it writes the same
 * path back. Named builds each path inside the mode's runs folder, as the game stores it.
 */
using System.IO;
using System.Linq;
using Slipways.Main.RunResults;
using Xunit;

namespace Tests.Main.RunResults
{
    public class RunFilenameTests
    {
        /// <summary>
        /// Places the file in the mode's own folder, which is where FromPath reads the game mode
        /// from.
        /// </summary>
        private static RunFilename Named(string mode, string filename)
            => RunFilename.FromPath(Path.Combine(RunFilename.PathForMode(mode), filename + ".json"));

        [Fact]
        public void AWonRunDecodesItsScoreAndFlags()
        {
            // The second field gives difficulty 3; in 10001234 the leading 1 marks the win and the
            // rest is the score 1234; the trailing fields set the quirks, known-seed and mods
            // flags.
            var run = Named("standard", "20260101120000-3-10001234-abc-qk-m-p_solar");

            Assert.True(run.IsWin);
            Assert.Equal(1234, run.Score);
            Assert.Equal(3, run.DifficultyOrdinal);
            Assert.True(run.UsedQuirks);
            Assert.True(run.IsKnownSeed);
            Assert.True(run.UsedMods);
            Assert.Equal("standard", run.GameMode);
        }

        [Fact]
        public void AWinWithScoreZeroStaysDistinctFromALoss()
        {
            // Only the leading digit differs, so a win scoring 0 stays apart from a loss; the
            // loss's remaining fields set no flag.
            var win = Named("standard", "20260101120000-1-10000000-abc-nu-");
            var loss = Named("standard", "20260101120000-1-00000000-abc-nu-");

            Assert.True(win.IsWin);
            Assert.Equal(0, win.Score);
            Assert.False(loss.IsWin);
            Assert.False(loss.UsedQuirks);
            Assert.False(loss.IsKnownSeed);
            Assert.False(loss.UsedMods);
        }

        [Fact]
        public void CampaignAndRankedSuffixesAreRead()
        {
            // A "c_" suffix carries the mission ID and an "r_" suffix the ranked week; a week that
            // isn't a number gives null.
            Assert.Equal("m07", Named("campaign", "20260101120000-1-10000050-abc-nu--c_m07").MissionID);
            Assert.Equal(12, Named("ranked", "20260101120000-1-10000050-abc-nu--r_12").RankedWeek);
            Assert.Null(Named("ranked", "20260101120000-1-10000050-abc-nu--r_x").RankedWeek);
        }

        [Fact]
        public void APathRoundTripsThroughTheRunsFolder()
        {
            var path = Path.Combine(RunFilename.PathForMode("sandbox"), "20260101120000-2-00000000-abc-nu-.json");
            // Compared as full paths, so separators and relative parts don't matter.
            Assert.Equal(Path.GetFullPath(path), Path.GetFullPath(RunFilename.FromPath(path).ToPath()));
        }
    }
}
