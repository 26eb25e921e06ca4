/*
 * Collects the settings for a new game in one GameConfig while the player prepares a run, and
 * hands that object over when the run starts. On initialization it sets a default difficulty and
 * draws a random sector from Seeding. The setters then overwrite the sector, difficulty,
 * breadcrumbs, scenario packages and mutators on that same object. FinalizeGameConfig stamps the
 * save and script versions and attaches the Keepsakes data, so it belongs after every other
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Seeds;
using Slipways.General.Persistence;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Persistence;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Persistent;
using Slipways.Toplevel.Preps.Views.Galaxies;
using UnityEngine;

namespace Slipways.Toplevel.Preps {
    [Transient]
    public class PrepConfig : Element<Preparations> {
        /// <summary>
        /// GameConfig and FinalizeGameConfig both return this field itself, so a caller holding it
        /// sees every later change made through this element.
        /// </summary>
        GameConfig _currentConfig = new GameConfig();

        public long Seed => _currentConfig.Seed;
        public GameConfig GameConfig => _currentConfig;

        protected override void OnInitialize() {
            SetDifficulty("reasonable");
            _currentConfig.Sector = World.Only<Seeding>().RandomSector();
        }

        public GameConfig FinalizeGameConfig() {
            _currentConfig.SaveVersion = 3;
            // The script version follows the chosen sector's seed version, so it is only correct
            // for the sector set at the time of this call.
            _currentConfig.ScriptsVersion = ScriptVersions.ProperForSeedVersion(_currentConfig.Sector.SeedVersion);
            _currentConfig.PreparationData = World.Only<Keepsakes>().SaveAll();
            return _currentConfig;
        }

        public SectorSpec RandomizeSector(IDictionary<object, object> options) {
            var seeding = World.Only<Seeding>();
            _currentConfig.Sector = seeding.RandomSector(options);

            // TriggerChange notifies this element's own observers; the seed selection view is
            // notified separately, and only when one exists in the world.
            TriggerChange();
            this.World.Any<UIMSeedSelection>()?.TriggerChange();
            return _currentConfig.Sector;
        }

        public void SetBreadcrumbs(IList pythonList, IList winOnlyList = null) {
            // OfType silently drops any entry that is not a string, so a mixed list from a script
            // keeps only its strings.
            _currentConfig.Breadcrumbs = pythonList.OfType<string>().ToList();
            if (winOnlyList != null) {
                _currentConfig.WinOnlyBreadcrumbs = winOnlyList.OfType<string>().ToList();
            } else {
                // Without a second list, any earlier win-only breadcrumbs are replaced by an empty
                // list rather than kept.
                _currentConfig.WinOnlyBreadcrumbs = new List<string>();
            }
        }

        public void SetSectorFromSeed(string seed) {
            // Unlike SetSector and RandomizeSector, this does not call TriggerChange, so observers
            // are not told about the new sector.
            _currentConfig.Sector = World.Only<Seeding>().SectorForSeed(seed, true);
        }

        public void SetSector(SectorSpec sector) {
            _currentConfig.Sector = sector;
            TriggerChange();
        }

        public void SetDifficulty(string difficulty) {
            _currentConfig.Difficulty = new DifficultyLevel(difficulty);
        }

        public void AddScenarioPackage(string package) {
            Debug.Log($"{package} added.");
            _currentConfig.NecessaryPackages.Add(package);
        }

        public void DropScenarioPackage(string package) {
            Debug.Log($"{package} dropped.");
            _currentConfig.NecessaryPackages.Remove(package);
        }

        public void ClearMutators() {
            _currentConfig.StandaloneMutators.Clear();
        }

        public void AddMutator(IDictionary<object, object> data) {
            _currentConfig.StandaloneMutators.Add(MutatorSpec.From(data));
        }

        public void AddMutator(Func<IDictionary<object, object>> mutatorLambda) {
            // The lambda runs through G.Scripting.RunGuarded, and whatever that returns is parsed
            // by the dictionary overload.
            var mutData = G.Scripting.RunGuarded(mutatorLambda, null);
            AddMutator(mutData);
        }
    }
}
