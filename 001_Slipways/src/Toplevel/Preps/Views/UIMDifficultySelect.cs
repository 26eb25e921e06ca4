/*
 * Holds a difficulty choice built from a script dictionary and spawns VDifficultySelect to display
 * it. On creation it reads the stored choice for StorageKey from the Preparations selections. If
 * the stored id is not offered, it falls back to the default level, then applies the result.
 * ReactToSelection writes the difficulty into the game configuration, runs the WhenSelected
 * callback and fires DifficultyChanged. The view calls it on every combobox pick.
 */
using System;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.Persistence;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Comboboxes;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Difficulties;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views
{
    [SpawnsView(typeof(VDifficultySelect))]
    public class UIMDifficultySelect : Model
    {
        public UIPositioning Positioning { get; set; }
        public float Delay { get; set; }
        public string StorageKey { get; set; }
        public System.Collections.Generic.List<DifficultyLevelOption> OfferedLevels { get; set; }
        public Action<string> WhenSelected { get; set; }

        public static UIMDifficultySelect From(System.Collections.Generic.IDictionary<object, object> dict)
        {
            var h = ScriptHelpers.FillFieldsFromPythonDict(new UIMDifficultySelect(), dict, true,
                conversions: new()
                {
                    ["positioning"] = o => UIPositioning.From((System.Collections.Generic.IDictionary<object, object>)o),
                }
            );
            // OfType drops entries of levels that are not dictionaries; a missing levels key
            // throws rather than yielding an empty list.
            h.OfferedLevels = ((System.Collections.IList)dict["levels"]).OfType<System.Collections.Generic.IDictionary<object, object>>().Select(DifficultyLevelOption.From).ToList();
            return h;
        }

        override protected void OnCreate()
        {
            // OfferedLevels needs an entry with IsDefault set, otherwise First throws; with
            // several defaults, the first one wins.
            string defaultValue = OfferedLevels.First(lv => lv.IsDefault).Id;
            string currentSetting = World.Only<Preparations>().Selections.Get(StorageKey, defaultValue);
            
            // Can this setting be used? Maybe the key is wrong, maybe the level
            // isn't available any more. Use default instead.
            DifficultyLevelOption current = OfferedLevels.FirstOrDefault((lv) => lv.Id == currentSetting);
            // Only the id is checked here: a stored id that is not among the offered levels is
            // overwritten with the default in the selections store.
            if(current == null)
            {
                World.Only<Preparations>().Selections.Set(StorageKey, defaultValue);
                current = OfferedLevels.First(lv => lv.Id == defaultValue);
            }
            ReactToSelection(current);
        }

        public void ReactToSelection(DifficultyLevelOption diff)
        {
            // Each selection builds a new DifficultyLevel from the id, replacing whatever the
            // configuration held.
            World.Only<Preparations>().Configuration.GameConfig.Difficulty = new DifficultyLevel(diff.Id);
            if(WhenSelected != null)
            {
                G.Scripting.RunGuarded(() => WhenSelected(diff.Id));
            }
            // Fire here to avoid accessing the MGameConfiguration from elsewhere.
            Trigger(Events.DifficultyChanged, diff.Id);
        }

        public static class Events
        {
            public static readonly Event<string> DifficultyChanged = new("DifficultyChanged");
        }

        public class DifficultyLevelOption
        {
            public string Id { get; set; }
            public Permission Available { get; set; }
            public bool IsDefault { get; set; }

            public static DifficultyLevelOption From(System.Collections.Generic.IDictionary<object, object> dict)
            {
                return ScriptHelpers.FillFieldsFromPythonDict(new DifficultyLevelOption(), dict);
            }
        }
    }
}
