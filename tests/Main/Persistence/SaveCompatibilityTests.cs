/*
 * Checks SaveCompatibility on saves built as JSON: whether one save version can reach another
 * through the chain of upgrade steps, what version a file counts as, and what UpgradeIfNecessary
 * does to the data. Save builds just the shape the class reads, configuration.SaveVersion and the
 * models under models.data keyed by model ID. Where no version is requested, the results show the
 * default target to be 3.
 */
using System;
using Newtonsoft.Json.Linq;
using Slipways.Main.Persistence;
using Xunit;

namespace Tests.Main.Persistence
{
    public class SaveCompatibilityTests
    {
        /// <summary>
        /// A null version leaves out the configuration object entirely; models are nested under
        /// "data".
        /// </summary>
        private static JObject Save(int? version, JObject models = null)
        {
            var save = new JObject();
            if (version != null) save["configuration"] = new JObject { ["SaveVersion"] = version.Value };
            if (models != null) save["models"] = new JObject { ["data"] = models };
            return save;
        }

        [Fact]
        public void EqualVersionsAreCompatibleEvenWithoutAFix()
        {
            // Equal versions count as compatible whether or not any upgrade step joins them.
            Assert.True(SaveCompatibility.VersionsCompatible(7, 7));
        }

        [Fact]
        public void VersionsJoinedByAFixAreCompatible()
        {
            // 0 upgrades to 1; with one argument the target is the default 3, which 2 reaches in
            // one step.
            Assert.True(SaveCompatibility.VersionsCompatible(0, 1));
            Assert.True(SaveCompatibility.VersionsCompatible(2));
        }

        [Fact]
        public void ABrokenChainOrADowngradeIsIncompatible()
        {
            // Neither 0 nor 1 reaches 3, so the chain of steps breaks after 1; 3 to 2 is refused
            // as a downgrade.
            Assert.False(SaveCompatibility.VersionsCompatible(0));
            Assert.False(SaveCompatibility.VersionsCompatible(1));
            Assert.False(SaveCompatibility.VersionsCompatible(3, 2));
        }

        [Fact]
        public void AFileWithoutAVersionCountsAsVersionZero()
        {
            // A file without configuration reads as version 0, which can't reach 3 but matches a
            // request for 0.
            Assert.False(SaveCompatibility.IsSaveFileCompatible(Save(null)));
            Assert.True(SaveCompatibility.IsSaveFileCompatible(Save(null), requestedVersion: 0));
            Assert.True(SaveCompatibility.IsSaveFileCompatible(Save(3)));
        }

        [Fact]
        public void UpgradeOfTheRequestedVersionReturnsTheFileAsItIs()
        {
            var save = Save(3);
            // Nothing to upgrade, so the very same object comes back, unchanged.
            Assert.Same(save, SaveCompatibility.UpgradeIfNecessary(save));
            Assert.Equal(3, (int)save["configuration"]["SaveVersion"]);
        }

        [Fact]
        public void UpgradeFromZeroRenamesTheMusicFieldAndStampsTheVersion()
        {
            // Version 0 data: the music model names its track under _musicName.
            var music = new JObject { ["_musicName"] = "MusicWin" };
            var save = Save(0, new JObject { ["Odometer:1"] = new JObject(), ["IngameMusic:2"] = music });

            var upgraded = SaveCompatibility.UpgradeIfNecessary(save, requestedVersion: 1);

            var data = (JObject)upgraded["models"]["data"]["IngameMusic:2"];
            // The old name moves to _playingID and is removed, and a _musicLoaded list of three
            // tracks is added.
            Assert.Equal("MusicWin", (string)data["_playingID"]);
            Assert.Null(data["_musicName"]);
            Assert.Equal(new[] { "MusicMain", "MusicWin", "MusicLost" }, data["_musicLoaded"].ToObject<string[]>());
            // Stamped with the requested 1, not the default 3.
            Assert.Equal(1, (int)upgraded["configuration"]["SaveVersion"]);
        }

        [Fact]
        public void UpgradeFromTwoStampsVersionThree()
        {
            var upgraded = SaveCompatibility.UpgradeIfNecessary(Save(2));
            Assert.Equal(3, (int)upgraded["configuration"]["SaveVersion"]);
        }

        [Fact]
        public void UpgradeBetweenIncompatibleVersionsThrows()
        {
            // Version 1 has no path to 3, so the upgrade throws.
            Assert.Throws<InvalidOperationException>(() => SaveCompatibility.UpgradeIfNecessary(Save(1)));
        }
    }
}
