/*
 * Holds the scenario list and the current selection for the scenario selector view, built from
 * dictionaries through ScriptHelpers.FillFieldsFromPythonDict. Each change to this model is
 * forwarded as a change on PagedUI. UpdateScenarios replaces the list while keeping the selection
 * by ID, then raises RecreationNeeded followed by the change event. Select either changes the
 * selection or, when the same scenario is chosen again, advances the paged UI.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Maths;
using Slipways.General.Permissions;
using Slipways.General.UI.Paged;
using Slipways.Main.Scripts;
using Slipways.Rendering.Meshes;
using Slipways.Toplevel.Preps.Views.Galaxies;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Galaxies {
    [SpawnsView(typeof(VScenarioSelector))]
    [Transient]
    public class UIMScenarioSelector : Model {
        public Vector3 Position { get; private set; }
        public Vector3 Rotation { get; private set; }
        public float Size { get; private set; }
        public System.Collections.Generic.List<SelectorScenario> Scenarios { get; private set; } = [];
        public SelectorScenario? Selected { get; private set; }
        
        public static class Events {
            public static readonly Event<Model> RecreationNeeded = new(nameof(RecreationNeeded));
        }
        
        private UIMScenarioSelector() { }

        /// <summary>
        /// The `scenarios` key is excluded from field filling because its entries need conversion.
        /// The dictionary must hold that key as an IList whose elements are all dictionaries, since
        /// the indexer and Cast throw otherwise.
        /// </summary>
        public static UIMScenarioSelector From(IDictionary<object, object?> dict) {
            var instance = ScriptHelpers.FillFieldsFromPythonDict(new UIMScenarioSelector(), dict, skipNulls: true, skippedFields: ["scenarios"]);
            instance.Scenarios = ((IList)dict["scenarios"]).Cast<IDictionary<object, object?>>().Select(SelectorScenario.From).ToList();
            return instance;
        }

        protected override void OnInitialize() {
            // Any change here marks the paged UI as changed too.
            ListenTo<Model>(Model.Events.AfterChanged, () => World.Only<PagedUI>().TriggerChange(), this);
        }

        public void UpdateScenarios(IList pythonList) {
            // Kept by ID because the new list holds new SelectorScenario objects. If no new
            // scenario has that ID, Selected becomes null.
            var previouslySelected = Selected?.ID;
            // Unlike From, OfType here silently drops elements that are not dictionaries.
            Scenarios = pythonList.OfType<IDictionary<object, object?>>().Select(SelectorScenario.From).ToList();
            Selected = Scenarios.FirstOrDefault(s => s.ID == previouslySelected);
            
            // Raised before the change event so listeners that rebuild get the signal first.
            Trigger(UIMScenarioSelector.Events.RecreationNeeded, this);
            TriggerChange();
        }

        /// <summary>
        /// The comparison is by reference. Choosing a different scenario selects it and raises a
        /// change. Choosing the selected one again advances the paged UI. Select(null) with nothing
        /// selected does nothing, and Select(null) with a selection clears it.
        /// </summary>
        public void Select(SelectorScenario scenario) {
            if (Selected != scenario) {
                Selected = scenario;
                TriggerChange();
            } else if (Selected != null) {
                World.Only<PagedUI>().CompleteAndGoForward();
            }
        }
    }
    
    public class SelectorScenario {
        public string ID { get; set; }
        public Vector2 NormalizedPosition { get; set; }
        /// <summary>
        /// Defaults to an empty string, so it is not null when the dictionary lacks this key.
        /// </summary>
        public string Tag { get; set; } = "";
        public string Label { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string OtherInfo { get; set; }
        public Permission Available { get; set; }
        public int? BestScore { get; set; }
        public int? BestRank { get; set; }
        public List<string> Requires { get; set; }
        public List<string> ConnectsTo { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// The `id` key maps to ID. Only the string elements of the `requires` and `connects_to`
        /// lists are kept; other elements are dropped.
        /// </summary>
        public static SelectorScenario From(IDictionary<object, object?> dict) => ScriptHelpers
            .FillFieldsFromPythonDict(
                new SelectorScenario(), dict, skipNulls: true,
                fieldMap: new Dictionary<string, string> {
                    {"id", nameof(ID)}
                },
                conversions: new Dictionary<string, Func<object?, object?>> {
                    {"requires", o => ((IList)o!).OfType<string>().ToList()},
                    {"connects_to", o => ((IList)o!).OfType<string>().ToList()},
                }
            );
    }
}
