/*
 * Holds the description of how a scenario ended, whose fields carry JsonProperty attributes so
 * Newtonsoft.Json can serialize them. From builds an instance from a Python dictionary by filling
 * matching fields and keeping the whole dictionary in Data. IsShown decides which end-screen
 * elements appear, letting preview mode override the stored ShownElements list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Empires.WinLose {
    [System.Serializable]
    public class ScenarioEnd {
        [JsonProperty]
        public string Outcome { get; set; }
        
        [JsonProperty]
        public LocalizedString Heading { get; set; }
        
        [JsonProperty]
        public LocalizedString BannerContents { get; set; }
        
        [JsonProperty]
        public LocalizedString Comment { get; set; } // Appended at the end of the main text
        
        [JsonProperty]
        public bool Defeat { get; set; }

        [JsonProperty]
        public string DefeatIcon { get; set; } = "icon_no_color";
        
        [JsonProperty]
        public List<string> ShownElements { get; set; } = ["undo", "screenshot", "scoring_summary", "picks", "breakdown"];
            
        /// <summary>
        /// In preview mode these elements are hidden even when ShownElements lists them.
        /// </summary>
        private static readonly HashSet<string> SkippedInPreviews = ["undo", "screenshot", "picks"];
        /// <summary>
        /// In preview mode these are shown even when ShownElements omits them; the skip check runs
        /// first, so an element in both sets would be hidden.
        /// </summary>
        private static readonly HashSet<string> ForcedInPreview = ["fold", "run_record"];

        [JsonProperty]
        public List<string> SummaryItems { get; set; } = [];
        
        [JsonProperty]
        public IDictionary<object, object> Data { get; set; }
        
        [JsonProperty]
        public IPositionedModel FocusOn { get; set; }

        public static ScenarioEnd From(IDictionary<object, object> dict) {
            var ending = ScriptHelpers.FillFieldsFromPythonDict(new ScenarioEnd(), dict);
            // Keeps the source dictionary itself, so every key stays readable later, not just the
            // ones copied into properties.
            ending.Data = dict;
            return ending;
        }

        public bool IsShown(string element, GameConfig gameConfig) {
            if (gameConfig.PreviewMode) {
                if (SkippedInPreviews.Contains(element)) {
                    return false;
                }

                if (ForcedInPreview.Contains(element)) {
                    return true;
                }
            }
            
            // Reached outside preview mode, or in preview mode for elements in neither set; for
            // example "fold" shows in previews but otherwise only if listed.
            return ShownElements.Contains(element);
        }
    }
}
